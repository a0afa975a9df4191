/*
 * Meal budgets: a response with a success flag, company, terms and error wraps a list of
 * MealBudget. Each MealBudget links an employee profile (id and name) to a daily amount, a
 * currency, a voucher flag and a company.
 */
using System.Collections.Generic;

namespace GEOS.Models.HRM
{
    public class MealBudgetsResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public List<MealBudget> MealBudgets { get; set; }
        public Error error { get; set; }
    }

    public class MealBudget
    {
        public EmployeeProfile EmployeeProfile { get; set; }
        /// <summary>
        /// DailyAmount is an int, so a fractional daily amount cannot be stored here.
        /// </summary>
        public int DailyAmount { get; set; }
        public Currency Currency { get; set; }
        /// <summary>
        /// Voucher is a plain flag stored next to the amount and currency.
        /// </summary>
        public bool Voucher { get; set; }
        public string Company { get; set; }
    }

    public class EmployeeProfile
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
