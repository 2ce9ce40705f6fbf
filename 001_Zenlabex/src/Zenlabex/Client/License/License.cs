using System.Collections.Generic;
using System.Linq;

namespace Zenlabex.Client.License
{
    /// <summary>A licence as read from the licence file; an invalid one lists no components.</summary>
    public class License
    {
        public License(bool isValid, IEnumerable<string> components)
        {
            IsValid = isValid;
            Components = isValid ? (components ?? Enumerable.Empty<string>()).ToList() : new List<string>();
        }

        public bool IsValid { get; }

        public IList<string> Components { get; }
    }
}
