using System;
using System.Collections.Generic;

namespace GEOS.Models.PCM
{
	/// <summary>
	/// Envelope listing, for each plant, its base currency and one sale currency.
	/// </summary>
	public class SalesPlantsCurrenciesResponse
	{
		public bool success { get; set; }
		public string company { get; set; }
		public string terms { get; set; }
		public Error error { get; set; }
		public List<SaleCurrencyClass> Currencies { get; set; }
	}

	/// <summary>
	/// One plant and currency pair; a plant with several sale currencies appears once for each of
	/// them.
	/// </summary>
	public class SaleCurrencyClass
	{
		public Plant Plant { get; set; }
		public String BaseCurrency { get; set; }
		public String SaleCurrency { get; set; }
	}

	public class Plant
	{
		public int Id { get; set; }
		public String Name { get; set; }
	}


	//Clase para ordenar la lista que muestra las plants y las monedas disponibles
	public class SalePlantToDisplay
	{
		public PlantToDisplay Plant { get; set; } //Contiene el ID, Nombre y "bandera" de la PLANTA
		public String BaseCurrency{ get; set; } //Moneda base en del PLANTA, SIN VALOR, en base a esta se calcula el precio en las demas monedas
		public List<SaleCurrenciesByPlant> SaleCurrenciesByPlant { get; set; } //Contiene la lista de las monedas posibles para la PLANTA (SaleCurrency), asi como el precio calculado
	}

	public class PlantToDisplay
	{
		public int Id { get; set; }
		public String Name { get; set; }
		public String CountryFlagPath { get; set; }
	}

	public class SaleCurrenciesByPlant : System.ComponentModel.INotifyPropertyChanged
	{
		private String _currencyValue;
		/// <summary>
		/// Raises the change event so a price that arrives late replaces the loading state on
		/// screen.
		/// </summary>
		public String CurrencyValue { get { return _currencyValue; } set { _currencyValue = value; NotifyPropertyChanged("CurrencyValue"); } } //Precio calculado en base al Precio base por la tasa de conversion de la Currency
		public String CurrencyFlag { get; set; } //"Bandera" de la Currency posible
		/// <summary>
		/// Plain property with no change event, so the view does not see later changes to it.
		/// </summary>
		public bool IsLoaded { get; set; } //Bandera que establece si ya se mostró el precio de la Currency, esto para el efecto de carga.


		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}
	}
}
