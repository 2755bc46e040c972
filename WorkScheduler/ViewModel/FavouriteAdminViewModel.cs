/*
 * Backs a dialog for editing favourites. The constructor takes the current favourite and cost unit
 * lists from the plugin proxies and builds three commands. Deleting removes a favourite from the
 * bound list. Save asks the current favourite provider to save and then closes the view with true,
 * while Reset closes with false without saving.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Notification;
using WorkScheduler.Base.Service;
using WorkScheduler.Base.Util;

namespace WorkScheduler.ViewModel
{
    class FavouriteAdminViewModel : ViewModelBase
    {
        private KeyedCollection<int, CostUnit> costUnits_;
        private BindingList<Favourite> favourites_;

        /// <summary>
        /// Without arguments, a new Messenger and fresh proxies are used.
        /// </summary>
        public FavouriteAdminViewModel() : 
            this(new Messenger(), new CostUnitProxy(), new FavouriteProxy()) { }

        [PreferredConstructor]
        public FavouriteAdminViewModel(IMessenger messenger, IPluginProxy<ICostUnitProvider> costUnit, IPluginProxy<IFavouriteProvider> favourite)
        {
            this.Messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            this.CostUnit = costUnit ?? throw new ArgumentNullException(nameof(costUnit));
            this.Favourite = favourite ?? throw new ArgumentNullException(nameof(favourite));
            // A failure while loading providers or creating commands is shown, leaving
            // Favourites, CostUnits and the commands possibly null.
            try
            {
                // Favourites is the list returned by the current favourite provider, so deletions
                // change that list directly.
                this.Favourites = this.Favourite.Current.Favourites;
                this.CostUnits = this.CostUnit.Current.CostUnits;
                this.DeleteFavourite = new DelegateCommand<Favourite>(
                    "Delete Favourite",
                    RaiseDeleteFavourite);
                this.Reset = new DelegateCommand(
                    "Cancel",
                    RaiseReset);
                this.Save = new DelegateCommand(
                    "Ok",
                    RaiseSave);
            }
            catch(Exception exc) { ExcHandler.ShowException(exc); }
        }

        protected IMessenger Messenger { get; private set; }
        protected IPluginProxy<ICostUnitProvider> CostUnit { get; private set; }
        protected IPluginProxy<IFavouriteProvider> Favourite { get; private set; }

        public string GetTitle()
        {
            return ResManager.GetLanguageText("WorkScheduler.General", "FavouriteAdmin.Title");
        }

        public KeyedCollection<int, CostUnit> CostUnits
        {
            get { return this.costUnits_; }
            private set { this.SetField(ref this.costUnits_, value); }
        }
        public BindingList<Favourite> Favourites
        {
            get { return this.favourites_; }
            private set { this.SetField(ref this.favourites_, value); }
        }

        public DelegateCommand<Favourite> DeleteFavourite { get; private set; }
        private void RaiseDeleteFavourite(Favourite fav)
        {
            // Removing an item that is not in the list leaves it unchanged, since
            // Collection.Remove then returns false.
            this.Favourites.Remove(fav);
        }

        public DelegateCommand Reset { get; private set; }
        private void RaiseReset(object parameter)
        {
            // Only closes the view; favourites removed before this stay removed from the list.
            Messenger.TrySend(new ShowViewClose(false));
        }

        public DelegateCommand Save { get; private set; }
        private void RaiseSave(object parameter)
        {
            // Saving comes before closing, so an exception from Save leaves the view open.
            this.Favourite.Current.Save();
            Messenger.TrySend(new ShowViewClose(true));
        }
    }
}
