// Stand-in for the maker's activation service (PrinoVex.Gadgets), which can't be had here.
// It always refuses: no product is ever activated through it.
namespace PrinoVex.Gadgets
{
    public static class Util
    {
        public static bool ActivateProduct(string product)
        {
            return false;
        }
    }
}
