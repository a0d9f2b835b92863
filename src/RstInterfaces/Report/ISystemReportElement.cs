using System.Collections.Generic;

namespace RstInterfaces.Report
{
    /// <summary>
    /// One labelled entry of the system report, in English and in the user's language, with its
    /// detail lines (MoreInfo) and sub-groups (Children).
    /// </summary>
    public interface ISystemReportElement
    {
        IList<ISystemReportElement> Children { get; }

        IList<ISystemReportElement> MoreInfo { get; }

        string Label { get; }

        string LabelLocalized { get; }

        string Value { get; }

        string ValueLocalized { get; }

        string GetEnglish();

        string GetLocalized();
    }
}
