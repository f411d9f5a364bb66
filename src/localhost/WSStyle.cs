/*
 * Lists three web service styles, numbered zero to two in declared order.
 */
namespace QBWebConnector.localhost {
    using System.Xml.Serialization;
    using System.Web.Services;
    
    public enum WSStyle
    {
        
        Document = 0,
        
        RPC = 1,
        
        DocWrapped = 2,
    }
}
