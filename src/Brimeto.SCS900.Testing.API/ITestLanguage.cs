using System.Text;

namespace Brimeto.SCS900.Testing.API
{
    /// <summary>A display language of the host.</summary>
    public interface ITestLanguage
    {
        /// <summary>The encoding of the texts handed to the road engine.</summary>
        Encoding TextEncoding { get; }
    }
}
