/*
 * Shows an element only for contacts whose ContactData.ContactType is CompanyContact or
 * PersonalContactInfo. Every other type, and a null value, collapse it.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace renrovia
{
    public class TypeConvertVisibilty : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            if (value == null)
            {
                return Visibility.Collapsed; ;
            }
            // This cast is not inside a try, so a value that is not a ContactType throws into the
            // binding.
            ContactData.ContactType type = (ContactData.ContactType)value;
            if ( type == ContactData.ContactType.CompanyContact || type == ContactData.ContactType.PersonalContactInfo)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
