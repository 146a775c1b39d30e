/*
 * Immutable name and code pair for one entry of a license payload's AllowedCountries; only the
 * constructor sets them.
 */
namespace Ixremex.Application.License.Components
{
    public class AllowedCountry
    {
        public string Name { get; }

        public string Code { get; }

        private AllowedCountry()
        {
        }

        public AllowedCountry(string name, string code)
        {
            Name = name;
            Code = code;
        }
    }
}
