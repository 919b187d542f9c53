// Replaces the QLicense library (served by no registry): the licence entity, its types and states.
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace QLicense
{
    public enum LicenseTypes
    {
        Unknown = 0,
        Single = 1,
        Volume = 2
    }

    public enum LicenseStatus
    {
        UNDEFINED = 0,
        VALID = 1,
        INVALID = 2,
        CRACKED = 4
    }

    /// <summary>
    /// The licence fields every application's licence carries; an application derives from it and
    /// adds its own checks in DoExtraValidation.
    /// </summary>
    public abstract class LicenseEntity
    {
        [Browsable(false)]
        [XmlIgnore]
        public string AppName { get; protected set; }

        [XmlElement("UID")]
        public string UID { get; set; }

        [XmlElement("Type")]
        public LicenseTypes Type { get; set; }

        [XmlElement("CreateDateTime")]
        public DateTime CreateDateTime { get; set; }

        public abstract LicenseStatus DoExtraValidation(out string validationMsg);
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ShowInLicenseInfoAttribute : Attribute
    {
        public enum FormatType
        {
            String
        }

        public bool ShowInLicenseInfo { get; private set; }
        public string DisplayAs { get; private set; }
        public FormatType DataFormatType { get; private set; }

        public ShowInLicenseInfoAttribute(bool showInLicenseInfo, string displayAs, FormatType dataFormatType)
        {
            ShowInLicenseInfo = showInLicenseInfo;
            DisplayAs = displayAs;
            DataFormatType = dataFormatType;
        }
    }
}
