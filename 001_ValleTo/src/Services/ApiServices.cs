using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ValleTo.Clases;
using ValleTo.Models;

namespace ValleTo.Services
{
    /// <summary>
    /// HTTP calls to the ValleTo server. Each call answers a Transaction whose StatusCode is the
    /// HTTP status of the response (or HttpStatus.UnknownFailureStatus when no response came) and
    /// whose Result is the JSON body read as T. One HttpClient serves every call, so the session
    /// cookie the server sets on login goes with the later calls.
    /// </summary>
    public class ApiServices
    {
        /// <summary>
        /// The server's address, from the VALLETO_API_URL setting; this machine by default.
        /// </summary>
        public static readonly string API_URL = Environment.GetEnvironmentVariable("VALLETO_API_URL") ?? "http://127.0.0.1:5080";

        public static string URL { get; set; } = API_URL;

        public static string AMBIENTE { get; set; } = Environment.GetEnvironmentVariable("VALLETO_AMBIENTE") ?? "Local";

        static readonly HttpClient client = new HttpClient();

        public static Task<Transaction<T>> Get<T>(string url)
        {
            return Send<T>(HttpMethod.Get, url, null);
        }

        public static Task<Transaction<T>> Post<T>(string url, object obj)
        {
            return Send<T>(HttpMethod.Post, url, Json(obj));
        }

        public static Task<Transaction<T>> Put<T>(string url, object obj)
        {
            return Send<T>(HttpMethod.Put, url, Json(obj));
        }

        public static Task<Transaction<T>> Delete<T>(string url)
        {
            return Send<T>(HttpMethod.Delete, url, null);
        }

        /// <summary>
        /// Uploads a file as multipart form data; the server answers the path it stored it at.
        /// </summary>
        public static Task<Transaction<Transaction<string>>> SendProfilePhoto(string url, string fileName, byte[] fileArray)
        {
            var content = new MultipartFormDataContent();
            content.Add(new ByteArrayContent(fileArray), "file", fileName);
            return Send<Transaction<string>>(HttpMethod.Post, url, content);
        }

        static HttpContent Json(object obj)
        {
            return new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
        }

        static async Task<Transaction<T>> Send<T>(HttpMethod method, string url, HttpContent content)
        {
            try
            {
                using (var request = new HttpRequestMessage(method, url) { Content = content })
                using (var response = await client.SendAsync(request))
                {
                    string body = await response.Content.ReadAsStringAsync();
                    var transaction = new Transaction<T> { StatusCode = (int)response.StatusCode };
                    if (response.IsSuccessStatusCode)
                        transaction.Result = JsonConvert.DeserializeObject<T>(body);
                    else
                        transaction.Log = response.ReasonPhrase;
                    return transaction;
                }
            }
            catch (Exception ex)
            {
                return new Transaction<T> { StatusCode = (int)HttpStatus.UnknownFailureStatus, Log = "Verifique su conexión de internet y vuelva a intentarlo." };
            }
        }
    }
}
