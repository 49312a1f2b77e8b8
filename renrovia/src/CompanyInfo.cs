/*
 * Plain record pairing a company's ID with its enter code and name, both starting empty.
 */
namespace renrovia
{
    public class CompanyInfo
    {
        public CompanyInfo()
        {
            this.EnterCode = "";
            EnterName = "";
        }

        public int ID { get; set; }

        public string EnterCode { get; set; }

        public string EnterName { get; set; }



    }
}
