using Acr.UserDialogs;
using Diacritics.Extensions;
using GEOS.Models;
using GEOS.Models.TSM.Orders;
using GEOS.Resources;
using GEOS.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace GEOS.ViewModels.TSM.Services
{
    public class View_ChangeLogs_ViewModel : BaseViewModel
    {
        #region Attributes

        private List<CommentToDisplay> AllChangeLogs;   // Alojar a los registos de la bdd con los cuales se iniciará esta página, sin filtros. 
        private ObservableCollection<CommentToDisplay> _changeLogsToDisplay;    // Registros que se mostrará en el CollectionView, con o sin filtros.
        private List<EnumeratedItem> _usersList;        // Utilizador que hicieron comentários y que son mostrados en la lista de filtros. 
        private EnumeratedItem _selectedUser;           // Utilizador seleccionado para filtrar los registros. 
        private bool _haveChangeLogs;                   // Para saber si hay registros y mostrar/ocultar el contenedor que muestra a las lineas existentes. 
        private bool _dontHaveChangeLogs;               // Para saber si NO hay registros y mostrar/ocultar el contenedor que advierte que aún no hay comentários. 
        private bool _hasErrorDates;                    // Pongo valor true cuando las fechas de filtradas no están bien establecidas, ejemplo la fecha final es menor a la inicial. 
        private DateTime _fromDate;                     // Se considera solo la fecha, sin hora. 
        private DateTime _toDate;                       // Se considera solo la fecha, sin hora. 
        private DateTime _minDate;                      // La fecha más antigua de todos los comentarios, usarlo para preestablecer la fecha inicial. 
        private DateTime _maxDate;                      // La fecha más reciente de todos los comentarios, usarlo para preestablecer la fecha final. 
        private ObservableCollection<FilterBallon> _filtersList;    // Guardo todos los filtros seleccionados para posteriormente poder acorde a ellos eliminar. 
        private Command removeAllFilters;               // Elimina todos los filtros y muestra todos los comentarios. 
        private Command applyFilter;                    // Botón de aplicar filtros. 
        private string _textToFilter;                   // El texto escogido en la barra de busqueda. 

        #endregion // Attributes. 

        #region Attributes Encapsulations

        public Command<FilterBallon> RemoveFromFilter { get; } // Elimina uno de los filtros escogidos y vuelve a mostrará todos los comentarios, bien sea con o sin otros filtros.

        #endregion // Attributes Encapsulations. 

        #region Constructor

        public View_ChangeLogs_ViewModel(List<ChangeLogs_FindService> changeLogs)
        {
            // Formato de la fecha. 
            FormatDate = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

            // Inicializar la lista de filtros a utilizar. 
            FiltersList = new ObservableCollection<FilterBallon>();

            // Inicializar el comando que removerá al filtro escogido. 
            RemoveFromFilter = new Command<FilterBallon>(PerformRemoveFromFilter);

            if (changeLogs != null && changeLogs.Count > 0)
            {
                HaveChangeLogs = true;
                LoadChangeLogs(changeLogs);
            }
            else
            {
                HaveChangeLogs = false;
            }
        }

        private void LoadChangeLogs(List<ChangeLogs_FindService> changeLogs)
        {
            try
            {
                // El objeto que guardará la información de cada comentario. 
                List<CommentToDisplay> commentsList = new List<CommentToDisplay>();

                // Debo guardar una lista con todos los comentarios obtenidos, para que cuando se limpie uno de los filtros aplicados se muestren los registros sin filtro. 
                AllChangeLogs = new List<CommentToDisplay>();

                // Inicializar la lista de utilizadores que han hecho comentários. Ejemplo: si solo X y Y han hecho comentários, mostrar en la lista de filtros solo 
                // a estos dos utilizadores. 
                UsersList = new List<EnumeratedItem>();

                // La fecha Minima es necesaria porque es la que se escogerá como la predeterminada en la caja de texto FromDate, es decir que será la primera que aparezca. 
                MinDate = DateTime.ParseExact(changeLogs[0].CreationTime, "yyyy-MM-dd HH:mm:ss", null);

                // La fecha Maxima es necesaria porque es la que se escogerá como la predeterminada en la caja de texto ToDate, es decir que será la primera que aparezca. 
                MaxDate = DateTime.ParseExact(changeLogs[0].CreationTime, "yyyy-MM-dd HH:mm:ss", null);

                foreach (var log in changeLogs)
                {
                    DateTime tempDate = DateTime.ParseExact(log.CreationTime, "yyyy-MM-dd HH:mm:ss", null);

                    // Date keeps the raw "yyyy-MM-dd HH:mm:ss" text. Every later filter and the
                    // sort parse it again with ParseExact, so it must keep that exact format.
                    commentsList.Add(new CommentToDisplay()
                    {
                        CommentID = log.Id,
                        Date = log.CreationTime,
                        DateToDisplay = tempDate.ToShortDateString() + " " + tempDate.ToShortTimeString(),
                        CreatorID = log.Creator.Id,
                        CreatorName = log.Creator.FullName,
                        CreatorPhoto = new UriImageSource { Uri = new Uri("https://api.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + log.Creator.LinkedEmployee.Code + ".png"), CacheValidity = TimeSpan.FromHours(0.5), CachingEnabled = false },
                        Comment = log.Contents
                    });

                    // Registrar de forma única a todos los utilizadores que han hecho comentários.
                    if (!UsersList.Any(u => u.Id == log.Creator.Id))
                    {
                        // Each creator is added once, keyed by Id, in order of first appearance,
                        // so the user filter offers only people who have commented.
                        UsersList.Add(new EnumeratedItem()
                        {
                            Id = log.Creator.Id,
                            Namel18N = log.Creator.FullName,
                            ImageURL = new UriImageSource { Uri = new Uri("https://api.example/GEOS/Images.aspx?filepath=/Images/Employees/Rounded/" + log.Creator.LinkedEmployee.Code + ".png"), CacheValidity = TimeSpan.FromHours(0.5), CachingEnabled = false },
                        });
                    }

                    if (tempDate < MinDate)
                    {
                        MinDate = tempDate; // obtener la fecha mas antigua de todos los comentarios. 
                    }

                    if (tempDate > MaxDate)
                    {
                        MaxDate = tempDate; // obtener la fecha mas reciente de todos los comentarios. 
                    }
                }

                // Valores por defecto de la fecha final e inicial. 
                FromDate = MinDate;
                ToDate = MaxDate;

                // Sorted newest first by the full timestamp. Each filter pass walks AllChangeLogs
                // in order, so the filtered list keeps this order too.
                AllChangeLogs = commentsList.OrderByDescending(c => DateTime.ParseExact(c.Date, "yyyy-MM-dd HH:mm:ss", null)).ToList();
            }
            finally
            {
                // Mostrar a todos los registros en pantalla. 
                ChangeLogsToDisplay = new ObservableCollection<CommentToDisplay>(AllChangeLogs);
            }
        }

        private async Task DisplayFilteredLogs()
        {
            // The loading overlay is shown and, after a short delay, hidden around the filtering
            // work. The delay lets the overlay render before the list is rebuilt on the same
            // thread.
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await Task.Delay(100);

            // This clears the collection the view is bound to. Every branch below then either
            // refills it or replaces it.
            ChangeLogsToDisplay.Clear();
            if (!string.IsNullOrEmpty(TextToFilter))
            {
                // Any search text is dropped when filters are applied or removed, because this
                // method rebuilds the list without a text match. SearchBar_TextChanged runs the
                // text search again only when the text changes.
                TextToFilter = null;
            }
            if (FiltersList.Count == 0) // Si no hay filtros aplicados, mostrar todos los comentarios. 
            {
                ChangeLogsToDisplay = new ObservableCollection<CommentToDisplay>(AllChangeLogs);
            }
            else // Mostrar a todos los comentarios que coincidan con los filtros establecidos. 
            {
                #region try_catch

                try
                {
                    foreach (var cts in AllChangeLogs)
                    {
                        bool discard = false; // si es true entonces no se mostrará. 

                        // Filtrar, en caso de elección, por el utilizador. Es opcional. 
                        if (SelectedUser != null)
                        {
                            if (cts.CreatorID != SelectedUser.Id)
                            {
                                discard = true;
                            }
                        }

                        // Filtrar por la fecha final. Es opcional. 
                        if (!discard)
                        {
                            // A date bound counts as a filter only when it differs from the
                            // initial extreme. So a ToDate equal to MaxDate applies no upper
                            // bound. The same rule decides whether PerformApplyFilter adds a tag.
                            if (MaxDate != ToDate)
                            {
                                // Compares calendar days only. Example: with ToDate on the 10th, a
                                // comment at 10th 23:59 is kept and one at 11th 00:00 is dropped.
                                if (ToDate.Date < DateTime.ParseExact(cts.Date, "yyyy-MM-dd HH:mm:ss", null).Date)
                                {    // ejemplo: si la fecha final de este comentario es Mayor a la fecha final escogida, por ello no se mostrará. 
                                    discard = true;
                                }
                            }
                        }

                        // Filtrar por la fecha inicial. Es opcional. 
                        if (!discard)
                        {
                            // MinDate keeps its time of day, so FromDate does too until the user
                            // changes it. The comparison uses .Date, so that time never drops
                            // comments from the first day.
                            if (MinDate != FromDate)
                            {
                                if (FromDate.Date > DateTime.ParseExact(cts.Date, "yyyy-MM-dd HH:mm:ss", null).Date)
                                {    // ejemplo: si la fecha inicial de este comentario es Menor a la fecha inicial escogida, por ello no se mostrará. 
                                    discard = true;
                                }
                            }
                        }

                        if (!discard)
                        {
                            ChangeLogsToDisplay.Add(cts);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Enviar registro de error App Center.
                    Dictionary<string, string> data = await SendDataToAppCenter();
                    // Errors while filtering are reported to App Center with extra data and shown
                    // to the user. The loading overlay is still hidden below, because the catch
                    // does not return.
                    Crashes.TrackError(ex, data);

                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Error_TryAgainOrContactSupport, AppResources.Ok);
                }
                #endregion // try_catch
            }

            await Task.Delay(50);
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }

        #endregion // Constructor. 

        #region Methods

        private async void PerformApplyFilter()
        {
            // A status of 0 means a load is still in progress, so the tap is ignored. The same
            // guard is used in PerformRemoveAllFilters but not in PerformRemoveFromFilter.
            if (GetBusyStatus() == BusyStatus.Busy) { return; } // si aún está cargando no permitir hacer click.

            //Mostrar comentarios filtrados, solo si no hay error en las fechas. 
            if (!HasErrorDates)
            {
                // Eliminar los filtros anteriormente establecidos. 
                bool hadFilters = FiltersList.Count > 0;
                FiltersList.Clear();

                // Guardar los nuevos filtros a mostrar. 
                if (SelectedUser != null)
                {
                    FiltersList.Add(new FilterBallon()
                    {
                        Type = "selectedUser",
                        ValueToDisplay = SelectedUser.Namel18N
                    });
                }
                if (FromDate != this.MinDate)
                {
                    FiltersList.Add(new FilterBallon()
                    {
                        Type = "fromDate",
                        ValueToDisplay = AppResources.FromDate + ": " + FromDate.ToShortDateString()
                    });
                }
                if (ToDate != this.MaxDate)
                {
                    FiltersList.Add(new FilterBallon()
                    {
                        Type = "toDate",
                        ValueToDisplay = AppResources.ToDate + ": " + ToDate.ToShortDateString()
                    });
                }

                // If no filter differs from the defaults and none was active before, the list is
                // not rebuilt. The old tags have already been cleared above, though.
                if (FiltersList.Count > 0 || hadFilters)  // asegurarse de que almenos se use un filtro. 
                {
                    // Aplicar filtros y mostrar los comentarios que coinciden. 
                    await DisplayFilteredLogs();
                }
            }
        }

        private async void PerformRemoveFromFilter(FilterBallon filter)
        {
            // Tags are matched by Type, and each Type appears at most once in FiltersList, because
            // PerformApplyFilter clears the list before adding them.
            FilterBallon filterSelected = FiltersList.Where(f => f.Type.Equals(filter.Type)).FirstOrDefault();
            if (filterSelected != null)
            {
                FiltersList.Remove(filterSelected);

                switch (filter.Type)
                {
                    case "selectedUser":
                        SelectedUser = null;
                        break;
                    case "fromDate":
                        // Setting FromDate back to MinDate makes this bound inactive again. An
                        // equal value is how the filters and the tags tell that a date was not
                        // chosen.
                        FromDate = MinDate; // restaurar a la fecha mínima, para denotar que se está mostrado a todas desde tal forma. 
                        break;
                    case "toDate":
                        ToDate = MaxDate; // restaurar a la fecha máxima, para denotar que se está mostrado a todas hasta tal fecha. 
                        break;
                }

                // Mostrar los comentarios filtrados con los otros filtros que quedan. 
                await DisplayFilteredLogs();
            }
        }

        private async void PerformRemoveAllFilters()
        {
            if (GetBusyStatus() == BusyStatus.Busy) { return; } // si aún está cargando no permitir hacer click. 

            // Restaurar valores a negativo, algunos podrían cambiarse. 
            if (SelectedUser != null || FromDate != MinDate || ToDate != MaxDate)
            {
                SelectedUser = null;
                FromDate = MinDate; // restaurar a la fecha mínima, para denotar que se está mostrado a todas desde tal forma. 
                ToDate = MaxDate; // restaurar a la fecha máxima, para denotar que se está mostrado a todas hasta tal fecha. 

                if (FiltersList.Count > 0)
                {
                    // Eliminar los filtros anteriormente establecidos. 
                    FiltersList.Clear();

                    // Mostrar todos los comentarios. 
                    await DisplayFilteredLogs();
                }
            }
        }

        public async void SearchBar_TextChanged()
        {
            // Null means the text was cleared by DisplayFilteredLogs, so there is nothing to
            // search. This also stops a rebuild loop.
            if (TextToFilter == null)
                return;

            if (String.IsNullOrWhiteSpace(TextToFilter))
            {
                // Whitespace-only input is normalised to empty. This takes the path that shows the
                // unfiltered or filter-only list instead of matching spaces.
                TextToFilter = string.Empty;
            }

            // Se debe filtrar por Texto
            if (AllChangeLogs.Count > 0)
            {
                ChangeLogsToDisplay.Clear();

                if (TextToFilter != string.Empty)
                {
                    // The search term and each comment are both lower-cased with the invariant
                    // culture and stripped of accents. Example: "Révision" matches a search for
                    // "revision".
                    string searchTerm = TextToFilter.ToLowerInvariant().Trim().RemoveDiacritics(); //para ignorar acentos en el texto escogido por el utilizador
                    var allResults = AllChangeLogs.Where(c => c.Comment.ToLowerInvariant().RemoveDiacritics().Contains(searchTerm));

                    if (FiltersList.Count == 0)
                    {
                        foreach (var result in allResults)
                        {
                            ChangeLogsToDisplay.Add(result);
                        }
                    }
                    else
                    {
                        foreach (var cts in allResults)
                        {
                            // These are the same user and date-range rules as DisplayFilteredLogs,
                            // written as inclusion tests. They apply only when tags are active,
                            // because FiltersList is empty whenever every filter is at its
                            // default.
                            if (SelectedUser == null || cts.CreatorID == SelectedUser.Id) // Filtrar, en caso de elección, por el utilizador. Es opcional. 
                            {
                                if (MinDate == FromDate || FromDate.Date <= DateTime.ParseExact(cts.Date, "yyyy-MM-dd HH:mm:ss", null).Date) // considerando solo la fecha, ignorando la hora. 
                                {
                                    // ejemplo: si la fecha inicial de este comentario es Menor a la fecha inicial escogida, por ello no se mostrará. 

                                    if (MaxDate == ToDate || ToDate.Date >= DateTime.ParseExact(cts.Date, "yyyy-MM-dd HH:mm:ss", null).Date) // considerando solo la fecha, ignorando la hora. 
                                    {
                                        // ejemplo: si la fecha final de este comentario es Mayor a la fecha final escogida, por ello no se mostrará. 
                                        ChangeLogsToDisplay.Add(cts);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Clearing the text restores the view for the current filters. That call also
                    // sets TextToFilter to null.
                    await DisplayFilteredLogs();
                }
            }
        }

        #endregion // Methods. 

        #region Attributes Encapsulations

        public string FormatDate { get; set; }
        public ObservableCollection<CommentToDisplay> ChangeLogsToDisplay
        {
            get => _changeLogsToDisplay;
            set => SetProperty(ref _changeLogsToDisplay, value);
        }
        public List<EnumeratedItem> UsersList
        {
            get => _usersList;
            set => SetProperty(ref this._usersList, value);
        }
        public EnumeratedItem SelectedUser
        {
            get => _selectedUser;
            set => SetProperty(ref _selectedUser, value);
        }
        public Boolean HaveChangeLogs
        {
            get => _haveChangeLogs;
            set
            {
                SetProperty(ref _haveChangeLogs, value);
                // Keeps the two visibility flags opposite, so only one of the two containers is
                // ever shown.
                DontHaveChangeLogs = !value;
            }
        }
        public Boolean DontHaveChangeLogs
        {
            get => _dontHaveChangeLogs;
            set => SetProperty(ref _dontHaveChangeLogs, value);
        }
        public Boolean HasErrorDates
        {
            get => _hasErrorDates;
            set => SetProperty(ref _hasErrorDates, value);
        }
        public DateTime FromDate
        {
            get => _fromDate;
            set
            {
                SetProperty(ref _fromDate, value);
                // The check is skipped while either date is still default. During loading,
                // FromDate is set before ToDate, so the first assignment must not flag an error.
                if (value != default(DateTime) && ToDate != default(DateTime))
                {
                    // The full DateTime values are compared here, times included, while filtering
                    // uses only the date part. Both default bounds come from real comment
                    // timestamps, with MinDate never later than MaxDate.
                    if (DateTime.Compare(value, this.ToDate) > 0)
                    {
                        HasErrorDates = true;
                    }
                    else
                    {
                        HasErrorDates = false;
                    }
                }
            }
        }
        public DateTime ToDate
        {
            get => _toDate;
            set
            {
                SetProperty(ref _toDate, value);
                if (value != default(DateTime) && FromDate != default(DateTime))
                {
                    if (DateTime.Compare(value, this.FromDate) < 0)
                    {
                        HasErrorDates = true;
                    }
                    else
                    {
                        HasErrorDates = false;
                    }
                }
            }
        }
        public DateTime MinDate
        {
            get => _minDate;
            set => SetProperty(ref _minDate, value);
        }
        public DateTime MaxDate
        {
            get => _maxDate;
            set => SetProperty(ref _maxDate, value);
        }
        public ObservableCollection<FilterBallon> FiltersList
        {
            get => _filtersList;
            set => SetProperty(ref _filtersList, value);
        }
        public ICommand RemoveAllFilters
        {
            get
            {
                // The command is created on first access and then reused, so bindings always get
                // the same instance.
                return removeAllFilters ?? (removeAllFilters = new Command(
                    () => PerformRemoveAllFilters()));
            }
        }
        public ICommand ApplyFilter
        {
            get
            {
                return applyFilter ?? (applyFilter = new Command(
                    () => PerformApplyFilter()));
            }
        }
        public string TextToFilter
        {
            get => _textToFilter;
            set
            {
                SetProperty(ref _textToFilter, value);
            }
        }

        #endregion // Attributes Encapsulations. 
    }
}
