/*
 * Immutable record of one language choice: its short code, its name written in that language, and
 * its full region-qualified code, all fixed at construction.
 */
namespace MediaDownloader.Model
{
    public sealed class CultureName
    {
        public string CultureCode { get; private set; }

        public string FullCultureCode { get; private set; }

        public string Endonym { get; private set; }

        public CultureName(string cultureCode, string endonym, string fullCultureCode)
        {
            CultureCode = cultureCode;
            Endonym = endonym;
            FullCultureCode = fullCultureCode;
        }
    }
}
