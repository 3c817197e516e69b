// Stand-in for the licensing library KQCSerial (not the real one). Its activation server can't be
// reached from here, so this library always refuses: no serial validates or registers, nothing is
// licensed and no trial runs. Only a test's own call may open a trial, through TrialDaysForTests.
using System;
using System.Collections.Generic;

namespace KQCSerial
{
    public enum LicenseType { Standard, Renewal }

    public enum LicensedObjectType { APUser }

    public class LicensedObject
    {
        public LicensedObjectType Type { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
        public string DBName { get; set; }
        public bool ForceDisable { get; set; }
    }

    public class LicensingData
    {
        public LicenseType Type { get; set; }
        public DateTime InstallDate { get; set; }
        public DateTime LastVerificationDate { get; set; }
        public TimeSpan LicenseDuration { get; set; }
        public int NumberOfLicenses { get; set; }
        public List<LicensedObject> LicensedObjects { get; set; } = new List<LicensedObject>();
    }

    public class KQCSerial
    {
        public enum LicensingMode { Desktop, Web }

        /// <summary>
        /// Trial days left of the serials made after it is set. Set by test code alone; nothing in
        /// the program or its start sets it, so it stays 0 and no trial runs.
        /// </summary>
        public static int TrialDaysForTests;

        public KQCSerial(string productName, LicensingMode mode, ref object framework, bool web, TimeSpan trialPeriod)
        {
            ProductName = productName;
            FrameworkReference = framework;
            TrialDaysLeft = TrialDaysForTests;
        }

        public string ProductName { get; private set; }
        public object FrameworkReference { get; set; }
        public string Serial { get; private set; } = "";
        public int TrialDaysLeft { get; private set; }
        public int LicenseDaysLeft { get { return 0; } }

        public bool IsLicensed() { return false; }

        public bool IsWithinTrialPeriod() { return TrialDaysLeft > 0; }

        /// <summary>Asks the activation server, which can't be reached here: every serial is refused.</summary>
        public LicensingData GetLicensingDataForSerial(string serial)
        {
            throw new Exception("Invalid serial number: " + serial);
        }

        public LicensingData GetLicensingData() { return null; }

        public void RefreshLicensingData(bool force) { }

        public bool ApplyRenewalCode(string code) { return false; }

        public bool RegisterSerial(LicensingData data) { return false; }
    }
}
