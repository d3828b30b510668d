/*
 * Shell whose layout comes from its XAML via InitializeComponent.
 */
namespace MauiApp6
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
