// Stand-in for outside code: the vendor's licence value, which the licence checks take and return.
namespace GrapeCity.Documents.Common
{
    /// <summary>A licence that a licence check takes.</summary>
    public interface ILicense
    {
    }
}
