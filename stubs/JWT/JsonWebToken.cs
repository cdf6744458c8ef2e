// Stand-in for the static JWT.JsonWebToken of the JWT package's 1.x/2.x line, which the app calls but no served
// version has: hands on to the served JWT 3.0.1 JwtDecoder (HMAC signature check when verify is true).
using System.Collections.Generic;
using JWT.Serializers;

namespace JWT
{
    public static class JsonWebToken
    {
        /// <summary>Decodes the token's payload into a dictionary of claims; with verify, a wrong signature throws SignatureVerificationException.</summary>
        public static object DecodeToObject(string token, string key, bool verify)
        {
            var serializer = new JsonNetSerializer();
            var decoder = new JwtDecoder(serializer, new JwtValidator(serializer, new UtcDateTimeProvider()), new JwtBase64UrlEncoder());
            return decoder.DecodeToObject<IDictionary<string, object>>(token, key, verify);
        }
    }
}
