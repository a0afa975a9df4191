namespace GEOS.ViewModels.HRM.Expenses
{
    /// <summary>
    /// Kinds of expense attendee, as the TypeId the server gives them.
    /// </summary>
    public enum AttendeeType
    {
        Employee = 316,
        Customer = 318,
        Unknown = 1913
    }

    /// <summary>
    /// Numbers of the enumerated lists asked for with GetEnumerated.
    /// </summary>
    public enum EnumeratedID
    {
        ExpensePaymentMethods = 84,
        ExpenseTypes = 85
    }

    /// <summary>
    /// Expense types the pages treat apart.
    /// </summary>
    public enum ExpenseTypeID
    {
        InvitationToLunch = 1560
    }
}
