namespace PinpadServices.Passbook {
    /// <summary>
    /// Ten uint fields make 40 bytes, the figure Size is expected to carry.
    /// </summary>
    public struct ScanParameter
    {
        public uint Size;       // Specifies the Structure size.
        public uint Resolution; // Specifies the Scan resolution. 
        public uint ImageType;  // Specifies the scan image type.
        /// <summary>
        /// The valid range is 0x00 to 0xFF, although the field is a uint.
        /// </summary>
        public uint Threshold;  // Specifies the black-and - white Threshold of Color image.
        //  The value changes from 0x00 to 0xFF .
        public uint ScanSide;   // Specifies the scan Side(single or duplex).
        public uint Format;     // Specifies the image format of AF_ScanGetPicture function.
        /// <summary>
        /// The scan area runs from (ScanAreaXs, ScanAreaYs) at the top left to (ScanAreaXe,
        /// ScanAreaYe) at the bottom right.
        /// </summary>
        public uint ScanAreaXs; // Specifies the x axis of the left top of scan area.
        public uint ScanAreaYs; // Specifies the y axis of the left top of scan area.
        public uint ScanAreaXe; // Specifies the x axis of the right bottom of scan area.
        public uint ScanAreaYe; // Specifies the y axis of the right bottom of scan area.
    }
}
