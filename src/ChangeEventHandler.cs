namespace DeployLX.Licensing.v3 {
    internal delegate void ChangeEventHandler(object sender, ChangeEventArgs e);
}
