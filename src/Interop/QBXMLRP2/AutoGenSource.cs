namespace Interop.QBXMLRP2 {
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// The QBFileMode type exposed by TypeLibrary 'QBXMLRP2'
    /// </summary>
    [Guid("1BF2FE55-3BE7-44F7-AEC4-157814B73ADB")]
    [TypeIdentifier("4351618F-9059-4A79-B638-DCB8B97B3262", "Interop.QBXMLRP2.QBFileMode")]
    public enum QBFileMode
    {
        /// <summary>
        /// Corresponds to value 0 in the TypeLibrary.
        /// </summary>
        qbFileOpenSingleUser = 0,
        
        /// <summary>
        /// Corresponds to value 1 in the TypeLibrary.
        /// </summary>
        qbFileOpenMultiUser = 1,
        
        /// <summary>
        /// Corresponds to value 2 in the TypeLibrary.
        /// </summary>
        qbFileOpenDoNotCare = 2,
    }
    
    /// <summary>
    /// The QBXMLRPPersonalDataPrefType type exposed by TypeLibrary 'QBXMLRP2'
    /// </summary>
    [TypeIdentifier("4351618F-9059-4A79-B638-DCB8B97B3262", "Interop.QBXMLRP2.QBXMLRPPersonalDataPrefType")]
    public enum QBXMLRPPersonalDataPrefType
    {
        /// <summary>
        /// Corresponds to value 1 in the TypeLibrary.
        /// </summary>
        pdpRequired = 1,
        
        /// <summary>
        /// Corresponds to value 2 in the TypeLibrary.
        /// </summary>
        pdpOptional = 2,
        
        /// <summary>
        /// Corresponds to value 3 in the TypeLibrary.
        /// </summary>
        pdpNotNeeded = 3,
    }
    
    /// <summary>
    /// The QBXMLRPUnattendedModePrefType type exposed by TypeLibrary 'QBXMLRP2'
    /// </summary>
    [TypeIdentifier("4351618F-9059-4A79-B638-DCB8B97B3262", "Interop.QBXMLRP2.QBXMLRPUnattendedModePrefType")]
    public enum QBXMLRPUnattendedModePrefType
    {
        /// <summary>
        /// Corresponds to value 1 in the TypeLibrary.
        /// </summary>
        umpRequired = 1,
        
        /// <summary>
        /// Corresponds to value 2 in the TypeLibrary.
        /// </summary>
        umpOptional = 2,
    }
}
