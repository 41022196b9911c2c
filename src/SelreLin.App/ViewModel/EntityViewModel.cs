/*
 * Base view model for entities that ties each instance to an EntityRepository and implements
 * IEditableObject edit tracking. InitializeRepo and Dispose attach and remove property listeners
 * through the repository's shared manager when the repository enables them. Between BeginEdit and
 * EndEdit, subclasses call SetEdited to record changes, and EndEdit reports through OnEndEdit
 * whether any occurred.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Computation;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.ViewModel;
using SelreLin.MVVM.PropertyListener;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SelreLin.App.ViewModel
{
    public class EndEditEventArgs : EventArgs
    {
        public EndEditEventArgs(bool edited)
        {
            Edited = edited;
        }

        public bool Edited { get; }
    }

    public abstract class EntityViewModel<TModel> : EntityViewModelBase<TModel>, IViewModelEntity, IEditableObject
        where TModel : EntityBase
    {
        public EntityRepository Repository { get; private set; }

        public event EventHandler<EndEditEventArgs> OnEndEdit;

        protected bool Disposed = false;

        protected bool IsEditing { get; private set; }

        protected bool Edited = false;

        public virtual void InitializeRepo(object model, ViewModelRepositoryBase repo)
        {
            // Casts without a check, so a repository of another type throws InvalidCastException;
            // the model is initialized before listeners are attached.
            Repository = (EntityRepository)repo;

            InitializeModel(model);

            if (Repository.UsePropertyListeners)
            {
                AttachPropertyListeners(Repository.PropertyListenerManager
                    ?? throw new InvalidOperationException());
            }
        }
        public override void Dispose()
        {
            // Set before listeners are removed and base disposal runs; StateEntityViewModel's
            // Computed checks this flag.
            Disposed = true;

            if (Repository.UsePropertyListeners)
            {
                DestroyPropertyListeners(Repository.PropertyListenerManager 
                    ?? throw new InvalidOperationException());
            }

            base.Dispose();
        }
        public virtual void BeginEdit()
        {
            IsEditing = true;
        }
        public virtual void CancelEdit()
        {
            IsEditing = false;
            // Cancelling discards the edited flag without raising OnEndEdit.
            ClearEdited();
        }
        public virtual void EndEdit()
        {
            // Captured before ClearEdited resets it, so the event reports whether this edit
            // session changed anything.
            bool edited = Edited;
            IsEditing = false;
            ClearEdited();

            OnEndEdit?.Invoke(this, new EndEditEventArgs(edited));
        }

        protected void SetEdited()
        {
            // Changes made outside a BeginEdit/EndEdit session are not recorded.
            if (IsEditing)
            {
                Edited = true;
            }
        }

        private void ClearEdited()
        {
            Edited = false;
        }
    }
}
