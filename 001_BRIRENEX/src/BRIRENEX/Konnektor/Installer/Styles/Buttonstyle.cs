/*
 * Declares a Window subclass whose constructor adds nothing to the base Window.
 */
using System.Windows;
using System.Windows.Controls;

namespace BRIRENEX.Konnektor.Installer.Styles;

public class Buttonstyle : Window
{
    public Buttonstyle()
    {
    }
}
