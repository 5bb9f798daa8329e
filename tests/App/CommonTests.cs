/*
 * Checks Common.IsJWTValid against tokens built on the spot. It reads the token's expiry, takes an
 * optional buffer in minutes, rejects blank strings and tokens without an expiry, and throws on
 * text that is not a JWT. Other tests reuse Jwt to make session tokens.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using FacilityManager.Utils;
using Xunit;

namespace FacilityManager.Tests.App
{
    public class CommonTests
    {
        /// <summary>
        /// Builds an unsigned token with one email claim. A null expires leaves out the exp claim,
        /// which is the no-expiry case below.
        /// </summary>
        internal static string Jwt(DateTime? expires)
        {
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: new[] { new Claim("email", "bob@acme.example") }, expires: expires));
        }

        [Fact]
        public void IsJWTValid_ChecksExpiryWithBuffer_BlankOrNoExpIsInvalid_MalformedThrows()
        {
            Assert.True(Common.IsJWTValid(Jwt(DateTime.UtcNow.AddMinutes(10))));
            Assert.False(Common.IsJWTValid(Jwt(DateTime.UtcNow.AddMinutes(-10))));
            // The buffer moves the expiry by that many minutes. So -10 + 15 leaves 5 minutes and
            // the token is valid, while below 3 - 5 is already past.
            Assert.True(Common.IsJWTValid(Jwt(DateTime.UtcNow.AddMinutes(-10)), 15));
            Assert.False(Common.IsJWTValid(Jwt(DateTime.UtcNow.AddMinutes(3)), -5));
            Assert.False(Common.IsJWTValid(Jwt(null)));
            Assert.False(Common.IsJWTValid(null));
            Assert.False(Common.IsJWTValid("  "));
            Assert.ThrowsAny<ArgumentException>(() => Common.IsJWTValid("not-a-token"));
        }
    }
}
