/*
 * Mac Catalyst application delegate that starts the shared MAUI app and removes the File, Format,
 * Edit, View, Window and Help menus from the menu bar before calling the base menu builder.
 */
using Foundation;
using UIKit;

namespace LordaNia.Platforms.MacCatalyst
{
    [Register("AppDelegate")]
    public class AppDelegate : MauiUIApplicationDelegate
    {
        public override void BuildMenu(IUIMenuBuilder builder)
        {
            builder.RemoveMenu(UIMenuIdentifier.File.GetConstant());
            builder.RemoveMenu(UIMenuIdentifier.Format.GetConstant());
            builder.RemoveMenu(UIMenuIdentifier.Edit.GetConstant());
            builder.RemoveMenu(UIMenuIdentifier.View.GetConstant());
            builder.RemoveMenu(UIMenuIdentifier.Window.GetConstant());
            builder.RemoveMenu(UIMenuIdentifier.Help.GetConstant());
            base.BuildMenu(builder);
        }

        protected override MauiApp CreateMauiApp()
        {
            return MauiProgram.CreateMauiApp();
        }

    }
}
