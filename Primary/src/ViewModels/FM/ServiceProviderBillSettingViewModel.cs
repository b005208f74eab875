/*
 * Edits two nullable decimals, WeightError and CostError, which are kept in the
 * OrderInputPreSettingModel that SerializeUtils returns. LoadCommand copies the stored values into
 * the bindable properties. SaveCommand writes them back onto the model object from Get, calls
 * SerializeUtils.Save for that type, shows a toast and closes the dialog with DialogResult true.
 * CloseCommand closes the window without saving.
 */
using BRIVABEX.Models.Settings;
using System;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Models.Settings;
using Primary.Utils;
using Primary.Views.WIN;

namespace Primary.ViewModels.FM
{
    public class ServiceProviderBillSettingViewModel:NotificationObject
    {
        public ServiceProviderBillSettingViewModel()
        {
            // SaveCommand and CloseCommand take the dialog Window as their command parameter.
            LoadCommand = new DelegateCommand(Load);
            SaveCommand = new DelegateCommand<Window>(Add);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }
        #region Public Command
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand LoadCommand { get; private set; }
        #endregion

        #region Observable Properties
        private decimal? _weightError;
        public decimal? WeightError
        {
            get { return _weightError; }
            set
            {
                _weightError = value;
                RaisePropertyChanged("WeightError");
            }
        }
        private decimal? _costError;
        public decimal? CostError
        {
            get { return _costError; }
            set
            {
                _costError = value;
                RaisePropertyChanged("CostError");
            }
        }

        
        #endregion

        #region Executes
        public void Load()
        {
            try
            {
                // Any failure here, including a null model, is swallowed, and the two properties
                // keep their previous values, which are null on first load.
                OrderInputPreSettingModel model = SerializeUtils.Get<OrderInputPreSettingModel>();
                WeightError = model.WeightError;
                CostError = model.CostError;
            }
            catch (Exception)
            {
                
            }
        }


        public void Add(Window win)
        {
            try
            {
                // The values are set on the object Get returns before Save runs, and Save takes no
                // model argument.
                OrderInputPreSettingModel model = SerializeUtils.Get<OrderInputPreSettingModel>();
                model.WeightError = WeightError;
                model.CostError = CostError;
                SerializeUtils.Save<OrderInputPreSettingModel>();
                Toast.Show(Language.Get("Lang.SaveSuccess"));
                // Setting DialogResult closes a window opened with ShowDialog. An exception at any
                // step up to here is shown in a message box instead, and the window stays open.
                win.DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void CloseWindown(Window win)
        {
            // Closes without setting DialogResult, so ShowDialog reports false and nothing is
            // saved.
            win.Close();
        }
        #endregion
    }
}
