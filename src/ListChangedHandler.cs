namespace DeployLX.Licensing.v3 {
    internal delegate void ListChangedHandler(object sender, ListChangeEventArgs e);
}
