/*
 * Wraps one search-property model as a view-model item that shows its display name and sub-name.
 * Its delete command hands the model back through the delegate given at construction, so the owner
 * does the removal.
 */
using QProductBrowse.Interfaces;
using TorviLix;
using BrowserControlLib.WPF.ViewModels;
using System.Windows.Input;

namespace QProductBrowse.QProductBrowserForm
{
    internal class CSearchParamContainerVM : CBaseViewModel
    {
        private ISearchPropertyModel m_Model;
        private RelayCommand m_DeleteCmd;
        private DDeleteParam m_DeleteParamDelegate;
        public ISearchPropertyModel Model { get { return m_Model; } set { m_Model = value; } }

        public string Name { get { return m_Model.SearchProp.DisplayName; } }
        public string SubName { get { return m_Model.SearchProp.DisplaySubName; } }

        public ICommand DeleteCmd { get { return m_DeleteCmd; } }

        public CSearchParamContainerVM(ISearchPropertyModel pModel, DDeleteParam pDeleteDelegate)
        {
            m_Model = pModel;
            m_DeleteParamDelegate = pDeleteDelegate;

            // The command ignores its parameter, and its can-execute check always returns true, so
            // the delete command is never disabled.
            m_DeleteCmd = new RelayCommand((param) => DeleteCommandExecute(), (param) => AlwaysCanExecute());
        }

        private void DeleteCommandExecute()
        {
            m_DeleteParamDelegate(Model);
        }

        private bool AlwaysCanExecute()
        {
            return true;
        }
    }
}
