/*
 * Builds a compact JWT carrying one "userId" claim. It is signed with HMAC-SHA256 using the ASCII
 * bytes of the static key. No lifetime is set on the descriptor, so the token handler's defaults
 * apply.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;

public static class JWTGenerator
{
    private static string secretKey = "REPLACE_WITH_YOUR_JWT_SECRET_KEY!";

    public static string GenerateToken(string userId)
    {
        var tokenHandler = new JwtSecurityTokenHandler();
        var key = Encoding.ASCII.GetBytes(secretKey);

        var tokenDescriptor = new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(new[]
            {
                new Claim("userId", userId)
            }),
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256Signature)
        };

        var token = tokenHandler.CreateToken(tokenDescriptor);
        // WriteToken turns the token into its header.payload.signature string form.
        return tokenHandler.WriteToken(token);
    }
}
