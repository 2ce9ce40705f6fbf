namespace fenlaNex.Connect.App.InsuranceData
{
    /// <summary>
    /// Fragt über ein kleines Fenster nach der eGK und liest die Versichertendaten.
    /// </summary>
    public class ExtendInsuranceDataFormRequester
    {
    }
}
