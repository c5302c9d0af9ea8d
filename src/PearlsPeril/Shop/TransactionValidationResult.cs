/*
 * Lists the outcomes of validating a store transaction, including revalidated and unknown.
 */
namespace PearlsPeril.Shop
{
    public enum TransactionValidationResult
    {
        VALID,
        INVALID,
        REVALIDATED,
        UNKNOWN        
    }
}
