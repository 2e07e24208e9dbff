/*
 * Builds a request string and parses its response, returning a bool.
 */
namespace TagService.SIP
{
    public interface ICommand
    {
        string CreateRequest();

        bool ParseResponse(string response);
    }
}
