namespace LordaNia
{
    public partial class FontStylesPage
    {
        // The page whose item template ae builds (XAML compilation gives a data template its root).
        private sealed partial class ae
        {
            internal FontStylesPage root = null!;
        }
    }
}
