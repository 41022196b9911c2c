namespace SelreLin.Core.View.Dialogs;

// Core's input and list dialogs are the framework's views.
public class InputDialogView : SelreLin.MVVM.View.Dialogs.InputDialogView;

public class ListDialogView : SelreLin.MVVM.View.Dialogs.ListDialogView;
