/*
 * Lists two web service kinds, SOAP as zero and REST as one.
 */
namespace QBWebConnector {
    public enum WSType
    {
        
        SOAP = 0,
        
        REST = 1,
    }
}
