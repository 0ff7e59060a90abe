namespace VelsaZo
{
    /// <summary>
    /// Delegation of WizardReturnEventHandler
    /// </summary>
    public delegate void WizardReturnEventHandler(object sender, WizardReturnEventArgs e);
}
