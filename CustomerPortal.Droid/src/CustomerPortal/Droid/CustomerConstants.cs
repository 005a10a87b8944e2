namespace CustomerPortal.Shared
{
    /// <summary>
    /// The device the app runs on.
    /// </summary>
    public static class CustomerConstants
    {
        public static string Manufacturer { get; set; }
        public static string Model { get; set; }
    }
}
