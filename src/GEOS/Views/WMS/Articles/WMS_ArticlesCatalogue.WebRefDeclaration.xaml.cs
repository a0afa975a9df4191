using Acr.UserDialogs;
using DevExpress.XamarinForms.CollectionView;
using GEOS.Infrastructure.Helper;
using GEOS.Infrastructure.Services;
using GEOS.Models.WMS;
using GEOS.Resx;
using GEOS.ViewModels;
using GEOS.ViewModels.WMS.Articles;
using TeldeRelGEOS.WebRef_Live;
using TeldeRelGEOS.WebRef_Preprod;
using Microsoft.AppCenter.Analytics;
using System;
using ValueTuple = System.ValueTuple;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;
using Utils = GEOS.Services.Utils;

namespace GEOS.Views.WMS.Articles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WMS_ArticlesCatalogue : ContentPage
	{
	}
}
