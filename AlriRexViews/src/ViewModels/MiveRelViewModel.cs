namespace AlriRex.ViewModels
{
    public class MiveRelViewModel
    {
        /// <summary>
        /// Copied from the PasswordBox by MiveRel's PasswordChanged handler.
        /// </summary>
        public string VELVETRAUserPwd { get; set; }
    }
}
