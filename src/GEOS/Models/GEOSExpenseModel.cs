/*
 * Shared models for fetched expenses: UserExpenses wraps a list of Expense with the common
 * response fields, and Status, Type, Category and PaymentMethod describe an expense's lookups.
 * SignModel holds a signature with its signer and time, TipModel pairs a shown label with a tip
 * value, and Attendee links a type string to a Person.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GEOS.Models
{
    //GETEXPENSE
    #region GETExpenseModel
    public class UserExpenses
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
        public List<Expense> Expenses { get; set; }
    }
    public class Status
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string NameTranslated { get; set; }
        /// <summary>
        /// Reads the JSON key Color into ColorHex.
        /// </summary>
        [JsonProperty("Color")]
        public string ColorHex { get; set; }
    }
    /// <summary>
    /// Inside GEOS.Models this class is found before System.Type, so a plain Type in these models
    /// means this class.
    /// </summary>
    public class Type
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
    public class Category
    {
        public int Id { get; set; }
        public string Name { get; set; }
        [JsonProperty("Name_I18N")]
        public Dictionary<string, string> NameI18N { get; set; }
        /// <summary>
        /// JsonIgnore keeps NameTranslated out of serialization and deserialization, so after
        /// reading JSON it stays null until code sets it.
        /// </summary>
        [JsonIgnore]
        public string NameTranslated { get; set; }
    }
    public class PaymentMethod
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
    #endregion
    public class SignModel
    {
        public string DateTime { get; set; }
        public string FullName { get; set; }
        public string Signature { get; set; }
    }
    public class TipModel
    {
        public string Display { get; set; }

        public double Value { get; set; }

        public TipModel(string display, double value)
        {
            Display = display;
            Value = value;
        }
    }
    #region UserExpenses
    public class Attendee
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public Person Person { get; set; }
    }

    #endregion
}
