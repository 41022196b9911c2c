/*
 * Edits the scoring setup in a dialog: six landing point values, a combination factor, a five-row
 * bonus grid and three final matrices (semifinal, 25-entry quarterfinal, 20-entry quarterfinal).
 * The constructor loads the scalars and bonus values from the application settings and the three
 * matrices from the KombiFinalMatrix passed in, cutting each flat matrix into rows of five
 * editable cells. Reset commands rebuild one grid from fixed values and touch only the dialog.
 * Submit flattens the grids back and hands them to the matrix object for validation. Only when all
 * three are accepted does it write every value plus the serialized matrix to the settings, save,
 * and ask to close with a true result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json.Nodes;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;

namespace SelreLin.App.ViewModel.Dialogs;

public partial class PointsDialogVm : ViewModelBase, IDialogResultVmHelper
{
    /// <summary>
    /// Matrix object supplied by the caller; it is read once in the constructor and written only by
    /// Submit.
    /// </summary>
    private readonly KombiFinalMatrix _kombiFinalMatrix;

    public PointsDialogVm(KombiFinalMatrix kombiMatrix)
    {
        _kombiFinalMatrix = kombiMatrix;
        var settings = Properties.Settings.Default;
        LandingPoints1 = settings.LandingPoints1;
        LandingPoints2 = settings.LandingPoints2;
        LandingPoints3 = settings.LandingPoints3;
        LandingPoints4 = settings.LandingPoints4;
        LandingPoints5 = settings.LandingPoints5;
        LandingPoints6 = settings.LandingPoints6;
        KombiFactor = settings.KombiFactor;
        ReloadBonusItems(settings.Kombi11, settings.Kombi12, settings.Kombi13, settings.Kombi14,
            settings.Kombi23, settings.Kombi24, settings.Kombi25,
            settings.Kombi33, settings.Kombi34, settings.Kombi35);
        // Each Get...Matrix call returns a flat int array that the Reload methods below cut into
        // rows of five.
        ReloadQuarterFinals25Items(_kombiFinalMatrix.GetQuarter25Matrix());
        ReloadQuarterFinals20Items(_kombiFinalMatrix.GetQuarter20Matrix());
        ReloadSemiFinalsItems(_kombiFinalMatrix.GetSemiMatrix());
    }

    private decimal landingPoints1;
    private decimal landingPoints2;
    private decimal landingPoints3;
    private decimal landingPoints4;
    private decimal landingPoints5;
    private decimal landingPoints6;
    private decimal kombiFactor;
    /// <summary>
    /// Empty until the constructor's Reload calls replace them, so the getters never hand out null.
    /// </summary>
    private PointsMatrixRowVm[] bonusItems = [];
    private PointsMatrixRowVm[] semiFinalsItems = [];
    private PointsMatrixRowVm[] quarterFinals25Items = [];
    private PointsMatrixRowVm[] quarterFinals20Items = [];

    public decimal LandingPoints1
    {
        get => landingPoints1;
        set
        {
            // decimal.Equals compares by value, so entering the same number again raises no
            // notifications.
            if (decimal.Equals(landingPoints1, value)) return;
            landingPoints1 = value;
            // A change notification for SubmitCommand is raised alongside the property itself, so
            // bindings on the command are refreshed; every setter in this class repeats this
            // pattern.
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(LandingPoints1));
        }
    }
    
    public decimal LandingPoints2
    {
        get => landingPoints2;
        set
        {
            if (decimal.Equals(landingPoints2, value)) return;
            landingPoints2 = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(LandingPoints2));
        }
    }
    
    public decimal LandingPoints3
    {
        get => landingPoints3;
        set
        {
            if (decimal.Equals(landingPoints3, value)) return;
            landingPoints3 = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(LandingPoints3));
        }
    }
    
    public decimal LandingPoints4
    {
        get => landingPoints4;
        set
        {
            if (decimal.Equals(landingPoints4, value)) return;
            landingPoints4 = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(LandingPoints4));
        }
    }
    
    public decimal LandingPoints5
    {
        get => landingPoints5;
        set
        {
            if (decimal.Equals(landingPoints5, value)) return;
            landingPoints5 = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(LandingPoints5));
        }
    }
    
    public decimal LandingPoints6
    {
        get => landingPoints6;
        set
        {
            if (decimal.Equals(landingPoints6, value)) return;
            landingPoints6 = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(LandingPoints6));
        }
    }
    
    public decimal KombiFactor
    {
        get => kombiFactor;
        set
        {
            if (decimal.Equals(kombiFactor, value)) return;
            kombiFactor = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(KombiFactor));
        }
    }
    
    public PointsMatrixRowVm[] BonusItems
    {
        get => bonusItems;
        set
        {
            // Arrays compare by reference here. The Reload methods always build new arrays, so
            // they always raise the notifications, even when the contents are unchanged.
            if (Equals(bonusItems, value)) return;
            bonusItems = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(BonusItems));
        }
    }

    public PointsMatrixRowVm[] SemiFinalsItems
    {
        get => semiFinalsItems;
        set
        {
            if (Equals(semiFinalsItems, value)) return;
            semiFinalsItems = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(SemiFinalsItems));
        }
    }

    public PointsMatrixRowVm[] QuarterFinals25Items
    {
        get => quarterFinals25Items;
        set
        {
            if (Equals(quarterFinals25Items, value)) return;
            quarterFinals25Items = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(QuarterFinals25Items));
        }
    }

    public PointsMatrixRowVm[] QuarterFinals20Items
    {
        get => quarterFinals20Items;
        set
        {
            if (Equals(quarterFinals20Items, value)) return;
            quarterFinals20Items = value;
            OnPropertyChanged(nameof(SubmitCommand));
            OnPropertyChanged(nameof(QuarterFinals20Items));
        }
    }
    
    [RelayCommand]
    private void ResetBonus()
    {
        // The ten fixed values map in order onto kombi11..kombi35. For example, 60 lands in round
        // 1 column 1 and 8 in round 5 column 3. Nothing is saved until Submit.
        ReloadBonusItems(60, 56, 52, 48, 36, 32, 28, 16, 12, 8);
    }
    
    [RelayCommand]
    private void ResetQuarterFinals25()
    {
        // Uses the static QuarterMatrix25 rather than the instance's current matrix; the instance
        // itself stays unchanged until Submit.
        ReloadQuarterFinals25Items(KombiFinalMatrix.QuarterMatrix25);
    }

    [RelayCommand]
    private void ResetQuarterFinals20()
    {
        ReloadQuarterFinals20Items(KombiFinalMatrix.QuarterMatrix20);
    }
    
    [RelayCommand]
    private void ResetSemiFinals()
    {
        ReloadSemiFinalsItems(KombiFinalMatrix.SemiMatrix);
    }

    /// <summary>
    /// Lays the ten values into a 5x3 grid where column N holds the kombiN* values. Rows 1 and 2
    /// have only column 1, and row 5 has no column 1; those null cells report read-only through
    /// PointsMatrixRowVm. Submit's indexing depends on this exact layout.
    /// </summary>
    private void ReloadBonusItems(int kombi11, int kombi12, int kombi13, int kombi14,
        int kombi23, int kombi24, int kombi25,
        int kombi33, int kombi34, int kombi35)
    {
        BonusItems =
        [
            new PointsMatrixRowVm($"{Localization.Properties.R.JudgingRound.Get()} 1", kombi11, null, null),
            new PointsMatrixRowVm($"{Localization.Properties.R.JudgingRound.Get()} 2", kombi12, null, null),
            new PointsMatrixRowVm($"{Localization.Properties.R.JudgingRound.Get()} 3", kombi13, kombi23, kombi33),
            new PointsMatrixRowVm($"{Localization.Properties.R.JudgingRound.Get()} 4", kombi14, kombi24, kombi34),
            new PointsMatrixRowVm($"{Localization.Properties.R.JudgingRound.Get()} 5", null, kombi25, kombi35)
        ];
    }

    /// <summary>
    /// Five rows of five, starting at offsets 0, 5, 10, 15 and 20, covering entries 0..24.
    /// </summary>
    private void ReloadQuarterFinals25Items( int[] matrix)
    {
        QuarterFinals25Items =
        [
            GetFinalRow("K1", matrix, 0),
            GetFinalRow("K2", matrix, 5),
            GetFinalRow("K3", matrix, 10),
            GetFinalRow("K4", matrix, 15),
            GetFinalRow("K5", matrix, 20)
        ];
    }
    
    /// <summary>
    /// Only four rows, so entries 0..19 are shown; anything past index 19 is dropped when Submit
    /// flattens the rows back to 20 entries.
    /// </summary>
    private void ReloadQuarterFinals20Items( int[] matrix)
    {
        QuarterFinals20Items =
        [
            GetFinalRow("K1", matrix, 0),
            GetFinalRow("K2", matrix, 5),
            GetFinalRow("K3", matrix, 10),
            GetFinalRow("K4", matrix, 15)
        ];
    }
    
    /// <summary>
    /// Two rows of five, so the semifinal grid covers entries 0..9.
    /// </summary>
    private void ReloadSemiFinalsItems(int[] matrix)
    {
        SemiFinalsItems =
        [
            GetFinalRow("S1", matrix, 0),
            GetFinalRow("S2", matrix, 5)
        ];
    }

    /// <summary>
    /// Reads five consecutive entries from index i. ElementAtOrDefault yields 0 instead of throwing
    /// when the array is too short; for example, a 7-entry array read at i = 5 gives entries 5 and
    /// 6 followed by 0, 0, 0. Because those cells hold 0 rather than null, they stay editable.
    /// </summary>
    private PointsMatrixRowVm GetFinalRow(string name, int[] m, int i)
    {
        return new PointsMatrixRowVm(
            name,
            m.ElementAtOrDefault(i), 
            m.ElementAtOrDefault(i + 1), 
            m.ElementAtOrDefault(i + 2),
            m.ElementAtOrDefault(i + 3),
            m.ElementAtOrDefault(i + 4)
        );
    }
    
    /// <summary>
    /// Inverse of the Reload layout: it concatenates each row's five values in order and writes 0
    /// for any null. The result therefore always has five entries per row: 10 for semifinals, 25
    /// and 20 for the quarterfinals.
    /// </summary>
    private int[] RowsToMatrix(PointsMatrixRowVm[] rows)
    {
        var array = new List<int>();
        foreach (var p in rows)
        {
            array.Add(p.Value1 ?? 0);
            array.Add(p.Value2 ?? 0);
            array.Add(p.Value3 ?? 0);
            array.Add(p.Value4 ?? 0);
            array.Add(p.Value5 ?? 0);
        }
        return array.ToArray();
    }
    
    /// <summary>
    /// One grid row: a label and up to five nullable cells. The three-value constructor leaves
    /// Value4 and Value5 null, and any null cell reports its matching ReadonlyN as true.
    /// </summary>
    public class PointsMatrixRowVm(string name, int? v1, int? v2, int? v3)
    {
        public PointsMatrixRowVm(string name, int? v1, int? v2, int? v3, int? v4, int? v5) : this(name, v1, v2, v3)
        {
            Value4 = v4;
            Value5 = v5;
        }

        public string Name { get; set; } = name;
        public int? Value1 { get; set; } = v1;
        public int? Value2 { get; set; } = v2;
        public int? Value3 { get; set; } = v3;
        public int? Value4 { get; set; }
        public int? Value5 { get; set; }

        /// <summary>
        /// Computed from the current value on each read; this class has no change notification of
        /// its own.
        /// </summary>
        public bool Readonly1 => !Value1.HasValue;
        public bool Readonly2 => !Value2.HasValue;
        public bool Readonly3 => !Value3.HasValue;
        public bool Readonly4 => !Value4.HasValue;
        public bool Readonly5 => !Value5.HasValue;
    }

    [RelayCommand]
    private void Submit()
    {
        // The matrices are checked in a fixed order: semifinal, then 25, then 20. The first one
        // rejected by its Set method shows a message and returns, so no settings are written and
        // the dialog stays open.
        if (!_kombiFinalMatrix.SetSemi(RowsToMatrix(SemiFinalsItems)))
        {
            MessageBox.Show(Localization.Properties.R.KombiMatrixFormatInvalid.Get(), 
                Localization.Properties.R.Dialog_Validation_SemiFinal.Get());
            return;
        }
        if (!_kombiFinalMatrix.SetQuarter25(RowsToMatrix(QuarterFinals25Items)))
        {
            MessageBox.Show(Localization.Properties.R.KombiMatrixFormatInvalid.Get(), 
                Localization.Properties.R.Dialog_Validation_QuarterFinal.Get());
            return;
        }
        // The 20-entry quarterfinal reuses the quarterfinal message title, so both quarterfinal
        // failures read the same to the user.
        if (!_kombiFinalMatrix.SetQuarter20(RowsToMatrix(QuarterFinals20Items)))
        {
            MessageBox.Show(Localization.Properties.R.KombiMatrixFormatInvalid.Get(), 
                Localization.Properties.R.Dialog_Validation_QuarterFinal.Get());
            return;
        }
        // Reached only after all three Set calls returned true.
        var settings = Properties.Settings.Default;
        settings.LandingPoints1 = LandingPoints1;
        settings.LandingPoints2 = LandingPoints2;
        settings.LandingPoints3 = LandingPoints3;
        settings.LandingPoints4 = LandingPoints4;
        settings.LandingPoints5 = LandingPoints5;
        settings.LandingPoints6 = LandingPoints6;
        settings.KombiFactor = KombiFactor;
        // Indexes follow the ReloadBonusItems layout: row index r with column ValueN goes to
        // KombiN(r+1). A cell left empty is stored as 0.
        settings.Kombi11 = BonusItems[0].Value1 ?? 0;
        settings.Kombi12 = BonusItems[1].Value1 ?? 0;
        settings.Kombi13 = BonusItems[2].Value1 ?? 0;
        settings.Kombi14 = BonusItems[3].Value1 ?? 0;
        settings.Kombi23 = BonusItems[2].Value2 ?? 0;
        settings.Kombi24 = BonusItems[3].Value2 ?? 0;
        settings.Kombi25 = BonusItems[4].Value2 ?? 0;
        settings.Kombi33 = BonusItems[2].Value3 ?? 0;
        settings.Kombi34 = BonusItems[3].Value3 ?? 0;
        settings.Kombi35 = BonusItems[4].Value3 ?? 0;
        // Serialized after the Set calls above, so the saved text reflects the accepted matrices.
        settings.KombiMatrix = _kombiFinalMatrix.Serialize();
        settings.Save();
        // Passes true to listeners on RequestCloseDialog; Cancel passes false.
        RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));
    }

    [RelayCommand]
    private void Cancel()
    {
        // Closes with false without touching the settings or the matrix object.
        RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(false));
    }

    public event EventHandler<RequestCloseDialogEventArgs>? RequestCloseDialog;
}
