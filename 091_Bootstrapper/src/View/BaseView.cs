/*
 * Base for the page controls: the constructor that takes the window merges a style dictionary
 * chosen from the window's OS build number.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Bootstrapper.View
{
    public class BaseView : UserControl
    {
        public BaseView()
        {
        }

        public BaseView(BootstrapperMainUi bootstrapperMainUi)
        {
            // Build 9200 or above gets StylesAero2; anything lower, for example 7601, gets
            // StylesAero.
            if (bootstrapperMainUi.OsBuildNumber >= 9200)
            {
                Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/Bootstrapper;component/View/StylesAero2.xaml") });
            }
            else
            {
                Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/Bootstrapper;component/View/StylesAero.xaml") });
            }
        }
    }
}
