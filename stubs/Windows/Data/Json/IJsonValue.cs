// Stand-in for Windows.Data.Json.IJsonValue: a JSON value that writes itself as text.
namespace Windows.Data.Json
{
    public interface IJsonValue
    {
        string Stringify();
    }
}
