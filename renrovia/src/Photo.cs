/*
 * A mutable record for one photo, holding three String values, Mid, Src and Small. Each property
 * reads or writes its private field directly, and all three start as null.
 */
using System;

namespace renrovia
{
    public class Photo
    {
        private String mid;
        private String src;
        private String small;
        public String Mid
        {
            get
            {
                return mid;
            }

            set
            {
                mid = value;
            }
        }

        public String Src
        {
            get
            {
                return src;
            }

            set
            {
                src = value;
            }
        }

        public String Small
        {
            get
            {
                return small;
            }

            set
            {
                small = value;
            }
        }

    }
}
