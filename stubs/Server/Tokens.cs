// Stand-in of the company's server: the access tokens of its sign-in, JWTs signed (HMAC) with the
// server's key, kept across runs, so only tokens this server issued pass.
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace Server.Stub
{
    public class Tokens
    {
        private const string Issuer = "server-stub";
        private const string Audience = "facilitymanager";

        private readonly SymmetricSecurityKey key;

        public TimeSpan Lifetime { get; }

        public Tokens(TimeSpan lifetime, string signingKey)
        {
            Lifetime = lifetime;
            key = new SymmetricSecurityKey(SHA256.HashData(Encoding.UTF8.GetBytes(signingKey)));
        }

        public string Issue(string email, string name)
        {
            DateTime now = DateTime.UtcNow;
            var token = new JwtSecurityToken(Issuer, Audience,
                new[] { new Claim("sub", email), new Claim("email", email), new Claim("name", name ?? email) },
                now, now.Add(Lifetime), new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        /// <summary>
        /// The e-mail of a bearer token this server issued and that has not expired; else null.
        /// </summary>
        public string Validate(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            try
            {
                new JwtSecurityTokenHandler().ValidateToken(authorization.Substring(7).Trim(), new TokenValidationParameters
                {
                    ValidIssuer = Issuer,
                    ValidAudience = Audience,
                    IssuerSigningKey = key,
                    ClockSkew = TimeSpan.Zero
                }, out SecurityToken validated);
                return ((JwtSecurityToken)validated).Payload.TryGetValue("email", out object email) ? email as string : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
