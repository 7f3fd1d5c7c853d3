namespace DeployLX.Licensing.v3 {
    internal interface IChangeNotifier {
        event ChangeEventHandler Changed;
    }
}
