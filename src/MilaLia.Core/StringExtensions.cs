// The project's own small replacement for the maker's MilaLia.Core package, which no registry serves:
// only the member that ManageExcel calls.
namespace MilaLia.Core.Extensions
{
    public static class StringExtensions
    {
        public static string RemovePieces(this string value, char[] pieces)
        {
            // Splitting on the pieces and joining again drops them all, so "a*b:c" gives "abc".
            return string.Concat(value.Split(pieces));
        }
    }
}
