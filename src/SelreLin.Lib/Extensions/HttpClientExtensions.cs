/*
 * Blocking GET helpers that send with HttpClient.Send and read the whole response body as text or
 * bytes. The request and response are disposed when each method returns.
 */
namespace SelreLin.Lib.Extensions;

public static class HttpClientExtensions
{
    public static string GetString(
        this HttpClient client, 
        string url)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        // The status code is not examined, so the body of whatever response arrives is returned.
        using var response = client.Send(request);
        using var reader = new StreamReader(response.Content.ReadAsStream());
        return reader.ReadToEnd();
    }

    public static byte[] GetBytes(
        this HttpClient client,
        string url)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        using var response = client.Send(request);

        using var stream = response.Content.ReadAsStream();
        using MemoryStream mrs = new();
        stream.CopyTo(mrs);
        return mrs.ToArray();
    }
}
