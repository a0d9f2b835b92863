using RstInterfaces.Report;
using RstInterfaces.Utils;

namespace RstMailService.Report
{
    public partial class SystemReport
    {
        #region Private Methods

        /// <summary>
        /// Makes an element labelled with the English and localized texts of the key.
        /// </summary>
        private ISystemReportElement CreateReportElement(ResourceKeys label, (string english, string localized) value)
        {
            return new SystemReportElement(GetLabelStrings(label), value);
        }

        /// <summary>
        /// The value's text is the same in both languages.
        /// </summary>
        private ISystemReportElement CreateReportElement<T>(ResourceKeys label, T value)
        {
            var text = value?.ToString();
            return CreateReportElement(label, (text, text));
        }

        #endregion Private Methods
    }
}
