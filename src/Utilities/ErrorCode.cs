/*
 * Two enums: error codes for internal failures and for conflicts among channel bands, lockout
 * bands and reserved frequencies, and four service modes.
 */
namespace TouchstonePro.Utilities
{
    public enum ErrorCode
    {
        NoError,
        Unknown,
        Prep_Dynamic_Frequencies,
        Internal_Error,
        Conflict_Between_Channel_Bands_and_LockoutBands,
        Conflict_Between_Reserved_Frequencies_and_Lockout_Bands,
        Conflict_Between_Reserved_Frequencies_and_Channel_Bands
    }

    public enum ServiceMode { Smart_NoImport, Smart_WithImport, Dynamic_WithImport, Manual_WithImport }
}
