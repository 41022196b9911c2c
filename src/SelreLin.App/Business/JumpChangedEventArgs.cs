/*
 * Carries the jump before and after a change; either one may be null.
 */
using SelreLin.App.Data.Entities;

namespace SelreLin.App.Business;

public class JumpChangedEventArgs {
    public JumpChangedEventArgs(Jump? oldJump, Jump? newJump) {
        OldJump = oldJump;
        NewJump = newJump;
    }

    public Jump? OldJump {
        get;
    }

    public Jump? NewJump {
        get;
    }
}
