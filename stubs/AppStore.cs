// Stand-in for the app store's billing: no store is reached. A purchase answers unpaid; only a test sets paid.
public class AppStore
{
    public bool paid;

    public bool Purchase(string product) => paid;
}
