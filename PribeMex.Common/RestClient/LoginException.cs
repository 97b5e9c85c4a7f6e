/*
 * Carries the server's login-denial message out of AuthenticationConnector.GetToken.
 */
using System;

namespace PribeMex.Common.RestClient;

public class LoginException : Exception
{
    public LoginException(string message) : base(message) { }
}
