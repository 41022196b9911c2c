/*
 * Moves keyboard focus to the distance box whenever the competition state reports a new current
 * jump, but only while the page is loaded. The static event is subscribed on Loaded and removed on
 * Unloaded. The _subscribed flag keeps repeated Loaded or Unloaded events from attaching or
 * detaching the handler twice.
 */
using SelreLin.App.Business;
using System.Windows;
using System.Windows.Controls;

using Log = Serilog.Log;
using Keyboard = System.Windows.Input.Keyboard;
using Key = System.Windows.Input.Key;
using Mouse = System.Windows.Input.Mouse;
using MouseButton = System.Windows.Input.MouseButton;

namespace SelreLin.App.View.Pages;

/// <summary>
/// Interaction logic for JumpingPage.xaml
/// </summary>
public partial class JumpingPage : UserControl
{
    private bool _subscribed;

    public JumpingPage()
    {
        InitializeComponent();

        Loaded += JumpingPage_Loaded;
        Unloaded += JumpingPage_Unloaded;
    }

    private void JumpingPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_subscribed)
        {
            return;
        }

        CompetitionState.InstanceCurrentJumpChanged += State_CurrentJumpChanged;
        _subscribed = true;
    }

    private void JumpingPage_Unloaded(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!_subscribed)
        {
            return;
        }

        // The event is static, so without this the handler would keep the page alive and keep
        // moving focus after unloading.
        CompetitionState.InstanceCurrentJumpChanged -= State_CurrentJumpChanged;
        _subscribed = false;
    }

    private void State_CurrentJumpChanged(object sender, JumpChangedEventArgs e)
    {
        txtDistance.Focus();
    }
}
