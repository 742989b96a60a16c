using System;
using System.Collections.Generic;

namespace ExcelSplitAndMergePackage.Data
{
    /// <summary>
    /// This interface is used to represent split and merge options.
    /// </summary>
    public interface ISplitAndMergeOptions
    {
        #region Properties
        /// <summary>
        /// This property is used to fetch / define files.
        /// </summary>
        List<CFileCollection> Files { get; set; }

        /// <summary>
        /// This property is used to fetch split option.
        /// </summary>
        SplitOption SplitOption { get; set; }

        /// <summary>
        /// This property is used to fetch merge option.
        /// </summary>
        MergeOption MergeOption { get; set; }

        /// <summary>
        /// This property is used to fetch wheter user want to split all sheets or intervel.
        /// </summary>
        Boolean IsAllSheets { get; set; }

        /// <summary>
        /// This property is used to fetch wheter user want to keep first row as heading.
        /// </summary>
        bool IsKeepTheFirstRowsAsHeading { get; set; }

        /// <summary>
        /// This property is used to fetch wheter user want to create  folder.
        /// </summary>
        bool IsCreateFolder { get; set; }

        /// <summary>
        /// This property is used to fetch start sheet.
        /// </summary>
        int StartSheet { get; set; }

        /// <summary>
        /// This property is used to fetch end sheet.
        /// </summary>
        int EndSheet { get; set; }

        /// <summary>
        /// This property is used to fetch split into size.
        /// </summary>
        long  SplitIntoSize { get; set; }

        /// <summary>
        /// This property is used to fetch split into size unit.
        /// </summary>
        string SplitIntoSizeUnit { get; set; }

        /// <summary>
        /// This property is used to fetch output type.
        /// </summary>
        string OutputType { get; set; }

        /// <summary>
        /// This property is used to fetch destination path.
        /// </summary>
        string DestinationPath { get; set; }

        /// <summary>
        /// This property is used to fetch split after.
        /// </summary>
        int SplitAfter { get; set; }

        /// <summary>
        /// This property is used to fetch number of row heading.
        /// </summary>
        int NumberOfRowHeading { get; set; }

        /// <summary>
        /// This property is used to define whether license activated or not.
        /// </summary>
        bool IsLicenseActivated { get; set; }
        #endregion
    }
    /// <summary>
    /// This class is used to represent split and merge options.
    /// </summary>
    public class CSplitAndMergeOptions : ISplitAndMergeOptions
    {
        #region Private Members
        /// <summary>
        /// Files starts null because nothing creates the list, so callers must assign one before
        /// adding to it or enumerating it.
        /// </summary>
        private List<CFileCollection> _Files;
        /// <summary>
        /// With no initializer this holds 0 until set, and 0 matches no SplitOption member because
        /// that enum starts at 1.
        /// </summary>
        private SplitOption _SplitOption;
        /// <summary>
        /// Likewise starts at 0, which is not a MergeOption member.
        /// </summary>
        private MergeOption _MergeOption;
        private Boolean _IsAllSheets;
        private bool _IsKeepTheFirstRowsAsHeading;
        private bool _IsCreateFolder;
        /// <summary>
        /// No range check is done on StartSheet or EndSheet, so a start above the end, or negative
        /// values, are stored as given.
        /// </summary>
        private int _StartSheet;
        private int _EndSheet;
        /// <summary>
        /// The size is kept apart from its unit string and is never converted here, so the number
        /// alone has no scale.
        /// </summary>
        private long _SplitIntoSize;
        /// <summary>
        /// The string fields start null, not empty, until assigned.
        /// </summary>
        private string _SplitIntoSizeUnit;
        private string _OutputType;
        private string _DestinationPath;
        private int _SplitAfter;
        private int _NumberOfRowHeading;
        private bool _IsLicenseActivated;
        #endregion

        #region Public Members
        /// <summary>
        /// This property is used to fetch / define files.
        /// </summary>
        public List<CFileCollection> Files
        {
            get { return _Files; }
            // The setter stores the list reference, not a copy, so later edits through either
            // reference are seen by both.
            set { _Files = value; }
        }

        /// <summary>
        /// This property is used to fetch split option.
        /// </summary>
        public SplitOption SplitOption
        {
            get { return _SplitOption; }
            // C# does not range-check enum assignment, so any integer cast to SplitOption is
            // accepted here.
            set { _SplitOption = value; }
        }

        /// <summary>
        /// This property is used to fetch merge option.
        /// </summary>
        public MergeOption MergeOption
        {
            get { return _MergeOption; }
            set { _MergeOption = value; }
        }

        /// <summary>
        /// This property is used to fetch wheter user want to split all sheets or intervel.
        /// </summary>
        public Boolean IsAllSheets
        {
            get { return _IsAllSheets; }
            set { _IsAllSheets = value; }
        }

        /// <summary>
        /// This property is used to fetch wheter user want to keep first row as heading.
        /// </summary>
        public bool IsKeepTheFirstRowsAsHeading
        {
            get { return _IsKeepTheFirstRowsAsHeading; }
            set { _IsKeepTheFirstRowsAsHeading = value; }
        }

        /// <summary>
        /// This property is used to fetch wheter user want to create  folder.
        /// </summary>
        public bool IsCreateFolder
        {
            get { return _IsCreateFolder; }
            set { _IsCreateFolder = value; }
        }

        /// <summary>
        /// This property is used to fetch start sheet.
        /// </summary>
        public int StartSheet
        {
            get { return _StartSheet; }
            set { _StartSheet = value; }
        }

        /// <summary>
        /// This property is used to fetch end sheet.
        /// </summary>
        public int EndSheet
        {
            get { return _EndSheet; }
            set { _EndSheet = value; }
        }

        /// <summary>
        /// This property is used to fetch split into size.
        /// </summary>
        public long SplitIntoSize
        {
            get { return _SplitIntoSize; }
            set { _SplitIntoSize = value; }
        }

        /// <summary>
        /// This property is used to fetch split into size unit.
        /// </summary>
        public string SplitIntoSizeUnit
        {
            get { return _SplitIntoSizeUnit; }
            set { _SplitIntoSizeUnit = value; }
        }

        /// <summary>
        /// This property is used to fetch output type.
        /// </summary>
        public string OutputType
        {
            get { return _OutputType; }
            set { _OutputType = value; }
        }

        /// <summary>
        /// This property is used to fetch destination path.
        /// </summary>
        public string DestinationPath
        {
            get { return _DestinationPath; }
            set { _DestinationPath = value; }
        }

        /// <summary>
        /// This property is used to fetch split after.
        /// </summary>
        public int SplitAfter
        {
            get { return _SplitAfter; }
            set { _SplitAfter = value; }
        }

        /// <summary>
        /// This property is used to fetch number of row heading.
        /// </summary>
        public int NumberOfRowHeading
        {
            get { return _NumberOfRowHeading; }
            set { _NumberOfRowHeading = value; }
        }

        /// <summary>
        /// This property is used to define whether license activated or not.
        /// </summary>
        public bool IsLicenseActivated
        {
            get { return _IsLicenseActivated; }
            set { _IsLicenseActivated = value; }
        }
        #endregion
    }

    /// <summary>
    /// This class is used to get file collection.
    /// </summary>
    public class CFileCollection
    {
        #region Private Members
        /// <summary>
        /// A new instance has IsFileSelected false, FilePath null and both sizes 0 until each is
        /// set.
        /// </summary>
        private bool _IsFileSelected;
        private string _FilePath;
        private long _FileSize;
        private long _FileBytes;
        #endregion

        #region Public Members
        /// <summary>
        /// This property is used to fetch file selected or not.
        /// </summary>
        public bool IsFileSelected
        {
            get { return _IsFileSelected; }
            set { _IsFileSelected = value; }
        }

        /// <summary>
        /// This property is used to fetch file path.
        /// </summary>
        public string FilePath
        {
            get { return _FilePath; }
            set { _FilePath = value; }
        }

        /// <summary>
        /// This property is used to fetch file size.
        /// </summary>
        public long FileSize
        {
            get { return _FileSize; }
            set { _FileSize = value; }
        }

        /// <summary>
        /// This property is used to fetch file bytes.
        /// </summary>
        public long FileBytes
        {
            get { return _FileBytes; }
            set { _FileBytes = value; }
        }
        #endregion
    }
}
