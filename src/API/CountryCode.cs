namespace VALNEVIK.Huxley.Library.API
{
    /// <summary>
    /// The country that a company file's compliance region stands for.
    /// </summary>
    public enum CountryCode
    {
        Unknown = 0,
        Australia = 1,
        NewZealand = 2,
        UnitedKingdom = 3,
        Ireland = 4,
        Canada = 5,
        UnitedStates = 6
    }
}
