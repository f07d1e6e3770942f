/*
 * A plain WPF window subclass that adds no members of its own.
 */
using System.Windows;

namespace X3000_Resources
{
    public class MetroWindow : Window
    {
    }
}
