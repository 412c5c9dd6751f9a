// Stand-in for the old `libphonenumber` .NET library, which no registry serves. Only the members that
// DorvoMex calls, written from those calls: PhoneNumberUtil.Instance.Parse(number, region) and
// PhoneNumber.Format(PhoneNumberUtil.PhoneNumberFormat). The work is done by libphonenumber-csharp.
namespace libphonenumber
{
    public class PhoneNumberUtil
    {
        public enum PhoneNumberFormat
        {
            E164,
            INTERNATIONAL,
            NATIONAL,
            RFC3966
        }

        private static readonly PhoneNumberUtil instance = new PhoneNumberUtil();

        public static PhoneNumberUtil Instance
        {
            get { return instance; }
        }

        /// <summary>Parses a number written for the given region; throws on a text that is no number
        /// (PhoneNumbers.NumberParseException), as the callers expect inside their try.</summary>
        public PhoneNumber Parse(string numberToParse, string defaultRegion)
        {
            return new PhoneNumber(PhoneNumbers.PhoneNumberUtil.GetInstance().Parse(numberToParse, defaultRegion));
        }
    }

    public class PhoneNumber
    {
        private readonly PhoneNumbers.PhoneNumber number;

        internal PhoneNumber(PhoneNumbers.PhoneNumber number)
        {
            this.number = number;
        }

        public string Format(PhoneNumberUtil.PhoneNumberFormat format)
        {
            PhoneNumbers.PhoneNumberFormat f;
            switch (format)
            {
                case PhoneNumberUtil.PhoneNumberFormat.E164: f = PhoneNumbers.PhoneNumberFormat.E164; break;
                case PhoneNumberUtil.PhoneNumberFormat.NATIONAL: f = PhoneNumbers.PhoneNumberFormat.NATIONAL; break;
                case PhoneNumberUtil.PhoneNumberFormat.RFC3966: f = PhoneNumbers.PhoneNumberFormat.RFC3966; break;
                default: f = PhoneNumbers.PhoneNumberFormat.INTERNATIONAL; break;
            }
            return PhoneNumbers.PhoneNumberUtil.GetInstance().Format(number, f);
        }
    }
}
