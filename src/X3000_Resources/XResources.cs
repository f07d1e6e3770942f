using System;
using System.Windows;
using System.Windows.Threading;

namespace X3000_Resources
{
    public static class XResources
    {
        // Long jobs run on the UI thread; this lets the element repaint before the job goes on.
        public static void RefreshUiElement(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, new Action(delegate { }));
        }
    }
}
