/*
 * A thin HttpClient wrapper with a 10-second timeout. Get returns the response text, and Post
 * sends a JSON body and returns the parsed JSON object. Each call first clears the client's
 * default headers and fills them from the given JObject, so headers last only until the next call
 * on the same instance.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

public class YoutubeWebService
{
    private const int REQUEST_TIMEOUT_SEC = 10;
    private HttpClient client;

    public YoutubeWebService()
    {
        client = new HttpClient { Timeout = TimeSpan.FromSeconds(REQUEST_TIMEOUT_SEC)};

    }

    public void Dispose()
    {
        client.Dispose();
    }

    //Get方法
    public async Task<string> Get(string url, JObject headers)
    {
        // Header values are added as the JSON token's text; an empty JObject sends no extra
        // headers.
        client.DefaultRequestHeaders.Clear();
        foreach (var header in headers)
        {
            client.DefaultRequestHeaders.Add(header.Key, header.Value.ToString());
        }

        HttpResponseMessage response = await client.GetAsync(url);

        try
        {
            // A non-success status becomes an HttpRequestException that keeps the original as its
            // inner exception; the response is disposed on both paths.
            response.EnsureSuccessStatusCode();
            string responseBody = await response.Content.ReadAsStringAsync();
            response.Dispose();
            return responseBody;
        }
        catch (HttpRequestException e)
        {
            response.Dispose();
            throw new HttpRequestException(e.Message, e);
        }
    }

    //Post方法
    public async Task<JObject> Post(string url, JObject headers, JObject parameters)
    {
        client.DefaultRequestHeaders.Clear();
        foreach (var header in headers)
        {
            client.DefaultRequestHeaders.Add(header.Key, header.Value.ToString());
        }

        // The parameters are serialised as a UTF-8 application/json body.
        StringContent requestData
            = new StringContent(parameters.ToString(), Encoding.UTF8, "application/json");


        HttpResponseMessage response = await client.PostAsync(url, requestData);

        try
        {
            response.EnsureSuccessStatusCode();
            string responseBody = await response.Content.ReadAsStringAsync();
            response.Dispose();
            return JObject.Parse(responseBody);
        }
        catch (HttpRequestException e)
        {
            response.Dispose();
            throw new HttpRequestException(e.Message, e);
        }
    }
}
