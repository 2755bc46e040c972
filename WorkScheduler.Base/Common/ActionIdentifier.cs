namespace WorkScheduler.Base.Common
{
    /// <summary>
    /// A registered messenger action and the identification code it was registered with.
    /// </summary>
    public class ActionIdentifier
    {
        public WeakReferenceAction Action { get; set; }

        public string IdentificationCode { get; set; }
    }
}
