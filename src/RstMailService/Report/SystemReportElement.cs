/*
 * Holds one report entry: an English and a localized label and value, plus two lists of nested
 * entries that SystemReport fills and walks. The constructor normalizes the texts, and GetEnglish
 * and GetLocalized format them as "Label: Value".
 */
using RstInterfaces.Report;
using RstInterfaces.Utils;
using System;
using System.Collections.Generic;

namespace RstMailService.Report
{
    /// <summary>
    /// This is a value type, but the two lists are references shared by every copy. Adding to
    /// MoreInfo or Children through a copy therefore changes the lists of all copies.
    /// </summary>
    public struct SystemReportElement : ISystemReportElement
    {
        #region Constructors

        public SystemReportElement((string english, string localized) label, (string english, string localized) value)
        {
            // Only the label must be complete; a null value part becomes an empty string instead.
            if( label.english == null || label.localized == null)
            {
                throw new ArgumentNullException(nameof(label));
            }

            Value = value.english == null ? string.Empty : value.english;
            ValueLocalized = value.localized == null ? string.Empty : value.localized;
            // A colon is appended only if missing: "Model" becomes "Model:", while "Model:" stays
            // as it is.
            Label = label.english.EndsWith(":") ? label.english : label.english + ":";
            LabelLocalized = label.localized.EndsWith(":") ? label.localized : label.localized + ":";
            Children = new List<ISystemReportElement>();
            MoreInfo = new List<ISystemReportElement>();
        }

        #endregion Constructors

        #region Methods

        public string GetEnglish()
        {
            // After the constructor, Label always ends in a colon, so this empty case only arises
            // for a default instance.
            bool emptyProperties = string.IsNullOrEmpty(Label) && string.IsNullOrEmpty(Value);
            return emptyProperties ? string.Empty : Label + " " + Value;
        }

        public string GetLocalized()
        {
            bool emptyProperties = string.IsNullOrEmpty(LabelLocalized) && string.IsNullOrEmpty(ValueLocalized);
            return emptyProperties ? string.Empty : LabelLocalized + " " + ValueLocalized;
        }

        public override string ToString()
        {
            return GetEnglish();
        }

        #endregion Methods

        #region Properties

        public IList<ISystemReportElement> Children { get; }

        public IList<ISystemReportElement> MoreInfo { get; }

        public string Label { get; }

        public string LabelLocalized { get; }

        public string Value { get; }

        public string ValueLocalized { get; }

        #endregion Properties
    }
}
