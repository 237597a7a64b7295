/*
 * Holds the values of one EMV card read as plain strings, each behind its own getter and setter,
 * so the reading code fills it in field by field and the sending code reads it back. The fields
 * carry no checks on length, format or case: a setter keeps whatever string it is given, including
 * null, and every getter returns null for a value that was never set. The only behaviour beyond
 * storage is the error message, which getError builds and getEmvErrorMessage returns.
 */
using System;

namespace PinpadServices
{
    /// <summary>
    /// EMV values of one card read, as hex strings: the tags that frameChipData sends and the
    /// card fields that emvProc reads.
    /// </summary>
    public class EMVData
    {
        /// <summary>
        /// Tag values and the card fields all start as null; a reader must treat null as "not read
        /// yet", since nothing here fills in defaults.
        /// </summary>
        private string amountAuthorized, amountOther, applicationIdentifier, applicationInterchangeProfile;
        private string applicationPANsequencenumber, applicationTransactionCounter, applicationUsageControl;
        private string applnCryptogram, cryptogramInformationData, cvmResults, dedicatedFileName;
        private string iccApplicationID, interfaceDeviceSerial, issuerApplicationData, randomNumber;
        private string terminalApplicationVersionNumber, terminalCapabilities, terminalCountryCode;
        private string terminalType, terminalVerificationResults, transactionCurrencyCode, transactionDate;
        private string transactionseqCounter, transactionType;
        /// <summary>
        /// The last line holds card fields rather than EMV tags, and emvErrorMessage is the one
        /// field with no setter, so getError is its only writer.
        /// </summary>
        private string cardHolderName, discretionaryData, emvErrorMessage, encryptedTrack2, pan;

        /// <summary>
        /// Each pair reads and writes one field: a later set overwrites the earlier value, and the
        /// getter returns exactly the string last set.
        /// </summary>
        public string getAmountAuthorized() { return amountAuthorized; }
        public void setAmountAuthorized(string value) { amountAuthorized = value; }
        public string getAmountOther() { return amountOther; }
        public void setAmountOther(string value) { amountOther = value; }
        public string getApplicationIdentifier() { return applicationIdentifier; }
        public void setApplicationIdentifier(string value) { applicationIdentifier = value; }
        public string getApplicationInterchangeProfile() { return applicationInterchangeProfile; }
        public void setApplicationInterchangeProfile(string value) { applicationInterchangeProfile = value; }
        public string getApplicationPANsequencenumber() { return applicationPANsequencenumber; }
        public void setApplicationPANsequencenumber(string value) { applicationPANsequencenumber = value; }
        public string getApplicationTransactionCounter() { return applicationTransactionCounter; }
        public void setApplicationTransactionCounter(string value) { applicationTransactionCounter = value; }
        public string getApplicationUsageControl() { return applicationUsageControl; }
        public void setApplicationUsageControl(string value) { applicationUsageControl = value; }
        public string getApplnCryptogram() { return applnCryptogram; }
        public void setApplnCryptogram(string value) { applnCryptogram = value; }
        public string getCryptogramInformationData() { return cryptogramInformationData; }
        public void setCryptogramInformationData(string value) { cryptogramInformationData = value; }
        public string getCVMResults() { return cvmResults; }
        public void setCVMResults(string value) { cvmResults = value; }
        public string getDedicatedFileName() { return dedicatedFileName; }
        public void setDedicatedFileName(string value) { dedicatedFileName = value; }
        public string getICCApplicationID() { return iccApplicationID; }
        public void setICCApplicationID(string value) { iccApplicationID = value; }
        public string getInterfaceDeviceSerial() { return interfaceDeviceSerial; }
        public void setInterfaceDeviceSerial(string value) { interfaceDeviceSerial = value; }
        public string getIssuerApplicationData() { return issuerApplicationData; }
        public void setIssuerApplicationData(string value) { issuerApplicationData = value; }
        public string getRandomNumber() { return randomNumber; }
        public void setRandomNumber(string value) { randomNumber = value; }
        public string getTerminalApplicationVersionNumber() { return terminalApplicationVersionNumber; }
        public void setTerminalApplicationVersionNumber(string value) { terminalApplicationVersionNumber = value; }
        public string getTerminalCapabilities() { return terminalCapabilities; }
        public void setTerminalCapabilities(string value) { terminalCapabilities = value; }
        public string getTerminalCountryCode() { return terminalCountryCode; }
        public void setTerminalCountryCode(string value) { terminalCountryCode = value; }
        public string getTerminalType() { return terminalType; }
        public void setTerminalType(string value) { terminalType = value; }
        public string getTerminalVerificationResults() { return terminalVerificationResults; }
        public void setTerminalVerificationResults(string value) { terminalVerificationResults = value; }
        public string getTransactionCurrencyCode() { return transactionCurrencyCode; }
        public void setTransactionCurrencyCode(string value) { transactionCurrencyCode = value; }
        public string getTransactionDate() { return transactionDate; }
        public void setTransactionDate(string value) { transactionDate = value; }
        public string getTransactionseqCounter() { return transactionseqCounter; }
        public void setTransactionseqCounter(string value) { transactionseqCounter = value; }
        public string getTransactionType() { return transactionType; }
        public void setTransactionType(string value) { transactionType = value; }

        /// <summary>
        /// The card fields follow the same get/set rule as the tags; pan, track and name stay null
        /// when the read never reached them.
        /// </summary>
        public string getCardHolderName() { return cardHolderName; }
        public void setCardHolderName(string value) { cardHolderName = value; }
        public string getDiscretionaryData() { return discretionaryData; }
        public void setDiscretionaryData(string value) { discretionaryData = value; }
        public string getEncryptedTrack2() { return encryptedTrack2; }
        public void setEncryptedTrack2(string value) { encryptedTrack2 = value; }
        public string getPan() { return pan; }
        public void setPan(string value) { pan = value; }
        /// <summary>
        /// Returns null until getError has been called; afterwards it returns the last message
        /// getError built.
        /// </summary>
        public string getEmvErrorMessage() { return emvErrorMessage; }

        /// <summary>
        /// Records why application selection failed: the kernel found no application of the card
        /// in the terminal's list, so the card is not supported.
        /// </summary>
        public void getError(int ret)
        {
            // The code is appended as a decimal number: getError(-3) gives "Card not supported
            // (application selection returned -3)". Each call replaces any earlier message.
            emvErrorMessage = "Card not supported (application selection returned " + ret + ")";
        }
    }
}
