// Stand-in for IdentityModel 1.x's UserInfoClient: asks an OpenID Connect userinfo endpoint with a bearer token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace IdentityModel.Client
{
    public class UserInfoResponse
    {
        public bool IsError { get; set; }
        public string Raw { get; set; }
        public IEnumerable<Claim> Claims { get; set; } = new Claim[0];
    }

    public class UserInfoClient
    {
        private readonly Uri endpoint_;
        private readonly string token_;

        public UserInfoClient(Uri endpoint, string token)
        {
            endpoint_ = endpoint;
            token_ = token;
        }

        /// <summary>An error result for a refused token, a failed request or a body that is not a JSON object.</summary>
        public async Task<UserInfoResponse> GetAsync()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, endpoint_);
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token_ ?? "");
                    var response = await client.SendAsync(request);
                    string raw = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        return new UserInfoResponse { IsError = true, Raw = raw };
                    var json = JObject.Parse(raw);
                    return new UserInfoResponse
                    {
                        Raw = raw,
                        Claims = json.Properties().SelectMany(p => p.Value is JArray a ? a.Select(v => new Claim(p.Name, (string)v)) : new[] { new Claim(p.Name, (string)p.Value) }).ToList()
                    };
                }
            }
            catch (Exception e)
            {
                return new UserInfoResponse { IsError = true, Raw = e.Message };
            }
        }
    }
}
