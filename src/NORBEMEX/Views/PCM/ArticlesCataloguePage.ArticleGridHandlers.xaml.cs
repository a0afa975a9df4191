/*
 * Drives the article catalogue page: it builds the view model, handles pinch and double-tap zoom
 * on the image container, and saves article changes made from the grid. Pinch handling and
 * ResetImageScale share currentScale, the scale kept between gestures. Grid changes go through
 * SaveArt, which finds the selected row's Id and starts SaveArticleSQLite. That method sets the
 * inactive flag, sends the article with ChangeArticle and, for a selection, moves the article to
 * the top of the list, the grid and the cache. On appearing, the page restores the customer image
 * and discards unsaved article image and stock state.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using NORBEMEX.Interfaces.Shared;
using NORBEMEX.Models.DTO.PCM;
using NORBEMEX.Resources;
using NORBEMEX.ViewModels.PCM;
using NORBEMEX.Models.PCM;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using DevExpress.XamarinForms.DataGrid;
using System.Linq;

namespace NORBEMEX.Views.PCM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticlesCataloguePage : ContentPage
    {
        public ArticlesCataloguePage(int companyStructureId)
        {
            InitializeComponent();

            // The view model receives the page and the structure id. Gesture handlers are
            // subscribed only here, once per page instance.
            _baseViewModel = new ArticlesCatalogueViewModel(this, companyStructureId);

            customerImagePinchZoomContainer.DoubleTapped += DoubleTapped;
            articleImageZoom.PinchUpdated += PinchUpdated;
            _baseViewModel.DisplayedArticleName = _baseViewModel.PCMDisplayService.NameOrTranslatedName;
        }

        #region Methods

        void DoubleTapped(object sender, EventArgs e)
        {
            ResetImageScale();
        }

        /// <summary>
        /// e.Scale is relative to the start of the gesture, so it is multiplied by currentScale
        /// from the last completed pinch. For example, with currentScale 2 and e.Scale 1.5 the
        /// scale becomes 3, and Completed stores 3. With 1 × 0.8 = 0.8 the scale is clamped to 1
        /// and the pan is reset.
        /// </summary>
        void PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Running)
            {
                customerImagePinchZoomContainer.Scale = currentScale * e.Scale;

                if (customerImagePinchZoomContainer.Scale < 1)
                {
                    customerImagePinchZoomContainer.Scale = 1;
                    ResetImageScale();
                }
            }

            if (e.Status == GestureStatus.Completed)
            {
                currentScale = customerImagePinchZoomContainer.Scale;
            }
        }

        /// <summary>
        /// Resets both the scale and currentScale, so the next pinch multiplies from 1, and clears
        /// the pan offsets.
        /// </summary>
        private void ResetImageScale()
        {
            customerImagePinchZoomContainer.Scale = 1;
            currentScale = customerImagePinchZoomContainer.Scale;

            customerImagePinchZoomContainer.TranslationX = 0;
            customerImagePinchZoomContainer.TranslationY = 0;
        }

        /// <summary>
        /// The grid row index of the view model's SelectedItem is used directly as an index into
        /// ArticleSource, so the two must keep the same order. Property names other than the two
        /// handled are ignored.
        /// </summary>
        private void SaveArt<E>(E args, string propertyName)
        {
            switch (propertyName)
            {
                case "SelectedItem":
                    int index = ArticleDataGridView.View.GetRowIndex(_baseViewModel.SelectedItem);
                    _baseViewModel.ArticleId = ArticleSource[index].Id;
                    // The task is discarded, so SaveArt returns before the web call completes.
                    // Errors are handled inside SaveArticleSQLite.
                    _ = SaveArticleSQLite(ArticleSource[index].Id, "SelectedItem");
                    break;

                case "StrikethroughIsEnabled":
                    int index2 = ArticleDataGridView.View.GetRowIndex(_baseViewModel.SelectedItem);
                    _ = SaveArticleSQLite(ArticleSource[index2].Id, "StrikethroughIsEnabled");
                    break;

                default:
                    break;
            }
        }


        public async Task SaveArticleSQLite(int idArticle, string arg)
        {
            switch (arg)
            {
                case "SelectedItem":
                    try
                    {
                        var key = Preferences.Get("key", "");
                        // If no article with this Id is in the list, currentArticle is null and
                        // the case does nothing.
                        var currentArticle = _baseViewModel.ArticlesList.Where(a => a.Id == idArticle).FirstOrDefault();

                        if (currentArticle != null)
                        {
                            // The flag and ChangedBy are set before the call, so the request
                            // carries the new state.
                            currentArticle.IsNotActive = _baseViewModel.StrikethroughIsEnabled;
                            currentArticle.ChangedBy = _baseViewModel.CurrentUser.RemoteId;
                            var response = await _baseViewModel.PCMWebService.ChangeArticle(await _baseViewModel.PCMParametersService.GetParameters(), key, currentArticle);

                            // Any response code continues to the reordering below. Success only
                            // adds a debug line.
                            if (response.Code == NorbemexApi.Response.CodeEnum.Success)
                            {
                                Debug.WriteLine("Success");
                            }

                            _baseViewModel.ArticlesList.Where(a => a.Id == idArticle).FirstOrDefault().IsNotActive = _baseViewModel.StrikethroughIsEnabled;

                            // The row index is read before Remove, while the article is still in
                            // the list. For example, an article at row 4 is moved to row 0.
                            int oldRowIndex = ArticleDataGridView.View.GetRowIndex(currentArticle);
                            _baseViewModel.ArticlesList.Remove(currentArticle);

                            _baseViewModel.ArticlesList.Insert(0, currentArticle);

                            // The grid row is moved from the article's former index to 0, matching
                            // the insert at the top of the list.
                            ArticleDataGridView.View.MoveRow(oldRowIndex, 0);

                            // Reselecting the article by Id keeps the selection on it at row 0.
                            _baseViewModel.SelectedItem = _baseViewModel.ArticlesList.Where(a => a.Id == idArticle).FirstOrDefault();


                            // On est dans le cache
                            ArticlesCache._articles.Remove(currentArticle);
                            // This repeats the list's remove-and-insert, so the cache also keeps
                            // this article first.
                            ArticlesCache._articles.Insert(0, currentArticle);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including one from the web call, is logged, and the user
                        // sees a generic error alert.
                        Debug.WriteLine(ex.Message);
                        await _baseViewModel.PageService.DisplayAlert("", AppResources.ErrorMessage, AppResources.Ok, AppResources.Cancel);
                    }

                    break;

                // This case updates and sends the article like the selection case, but it does not
                // reorder anything. Instead, the response code goes to DisplayResponseMessage.
                case "StrikethroughIsEnabled":

                    try
                    {
                        var key = Preferences.Get("key", "");

                        var currentArticle = _baseViewModel.ArticlesList.Where(a => a.Id == idArticle).FirstOrDefault();

                        if (currentArticle != null)
                        {
                            currentArticle.IsNotActive = _baseViewModel.StrikethroughIsEnabled;
                            currentArticle.ChangedBy = _baseViewModel.CurrentUser.RemoteId;
                            var response = await _baseViewModel.PCMWebService.ChangeArticle(await _baseViewModel.PCMParametersService.GetParameters(),
                                key,
                                currentArticle);

                            // DisplayResponseMessage is async void, so it is not awaited and the
                            // break runs before any alert closes.
                            DisplayResponseMessage(response.Code);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                        await _baseViewModel.PageService.DisplayAlert("", AppResources.ErrorMessage, AppResources.Ok, AppResources.Cancel);
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Only BadRequest shows an alert. Success and every other code pass silently.
        /// </summary>
        async void DisplayResponseMessage(NorbemexApi.Response.CodeEnum responseCodeEnum)
        {
            switch (responseCodeEnum)
            {
                case NorbemexApi.Response.CodeEnum.Success:

                    break;
                case NorbemexApi.Response.CodeEnum.BadRequest:

                    await _baseViewModel.PageService.DisplayAlert("", "Erreur envoyé!", AppResources.Ok, AppResources.Cancel);

                    break;
                default:
                    break;
            }
        }

        #endregion


        /// <summary>
        /// This is the scale left after the last completed pinch, and the base for the next one. It
        /// starts at 1, meaning no zoom.
        /// </summary>
        double currentScale = 1;

        /// <summary>
        /// Sets _isTapped before pushing the popup for the current article. SetIsTapped lets the
        /// flag be cleared from outside.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            _isTapped = true;
            ArticlesPopup articlesPopup = new ArticlesPopup(_baseViewModel.CurrentArticle, _baseViewModel, _companyStructureId);
            _baseViewModel.PageService.PushPopupPage(articlesPopup);
        }
        public void SetIsTapped(bool val)
        {
            this._isTapped = val;
        }

        private void ArticlesCataloguePage_Appearing(object sender, EventArgs e)
        {
            // When the page's copy differs from the view model's, the view model is overwritten
            // with _lastBase64 and the page copy is synced to it.
            if (CustomerImageBase64 != _baseViewModel.CustomerImageBase64)
            {
                _baseViewModel.CustomerImageBase64 = _lastBase64;
                CustomerImageBase64 = _baseViewModel.CustomerImageBase64;
                Debug.WriteLine("Gardé en mémoire : " + _lastBase64);
            }
            // An unsaved current article loses its theoretical image, and all current object stock
            // is cleared, each time the page reappears.
            if (!_baseViewModel.CurrentArticleIsSaved)
            {
                 _baseViewModel.CurrentArticle.CleanCurrentTheoriticalImage();

                 _baseViewModel.PCMObjectStockService.CleanAllCurrentObjectStock();
            }
        }


    }
}
