/*
 * View model of the parameter search (SearchParamsUC binds its SearchCommand): the criteria the
 * browsed class offers, the search parameters added from them (a number compared with values, or a
 * text), and the search, which turns valid parameters into a CProductSearchFilter and fetches the
 * families that meet it through CThreadManager. An invalid parameter stops the search with its error.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using BrowserControlLib.WPF.ViewModels;
using QProductBrowse.QProductBrowserForm;
using QProductBrowse.QProductBrowserForm.QProductBrowseThreading;
using QSiteItems;

namespace QProductBrowse.ViewModel
{
  internal class CSearchParamsVM : CBaseViewModel
  {
    psItemsHandler m_resultsHandler;
    List<CSearchProperty> m_criteria = new List<CSearchProperty>();
    RelayCommand m_searchCmd;

    public CSearchParamsVM(psItemsHandler resultsHandler)
    {
      m_resultsHandler = resultsHandler;
      Params = new ObservableCollection<CSearchParamContainerVM>();
      m_searchCmd = new RelayCommand(p => search(), p => Params.Count > 0);
    }

    public event stringHandler errorMessage;

    public List<CSearchProperty> AvailableCriteria
    {
      get { return m_criteria; }
      set { m_criteria = value; OnPropertyChanged("AvailableCriteria"); }
    }

    public ObservableCollection<CSearchParamContainerVM> Params { get; private set; }

    public ICommand SearchCommand
    {
      get { return m_searchCmd; }
    }

    public CSearchParamContainerVM addParam(CSearchProperty prop)
    {
      ISearchPropertyModel model = prop.isText ? (ISearchPropertyModel)new CSimpleSearchProperty(prop) : new CBoundarySearchProperty(prop);
      CSearchParamContainerVM vm = new CSearchParamContainerVM(model, removeParam);
      Params.Add(vm);
      return vm;
    }

    void removeParam(ISearchPropertyModel model)
    {
      foreach (CSearchParamContainerVM vm in Params)
        if (vm.Model == model)
        {
          Params.Remove(vm);
          break;
        }
    }

    /// <summary>The filter of the parameters; null with the first invalid parameter's error.</summary>
    public CProductSearchFilter createFilter(out string error)
    {
      CProductSearchFilter psf = new CProductSearchFilter();
      error = string.Empty;
      foreach (CSearchParamContainerVM vm in Params)
        if (!psf.addSearchProperty(vm.Model))
        {
          vm.Model.ValidateValues(out error);
          error = vm.Name + ": " + error;
          return null;
        }
      return psf;
    }

    void search()
    {
      string error;
      CProductSearchFilter psf = createFilter(out error);
      if (psf == null)
      {
        if (errorMessage != null)
          errorMessage(error);
        return;
      }
      CThreadManager.instance.fetchSearchResults(psf, m_resultsHandler);
    }
  }
}
