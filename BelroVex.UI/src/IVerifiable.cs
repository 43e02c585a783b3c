namespace BelroVex.UI
{
    /// <summary>
    /// A form whose checks run through VerifierExtension; InitVerifier fills CheckerDictionary.
    /// </summary>
    public interface IVerifiable
    {
        DataVerifier CheckerDictionary { get; set; }
    }
}
