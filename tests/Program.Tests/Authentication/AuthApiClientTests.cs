/*
 * Each test starts a LocalAuthServer whose handler returns a fixed status and body, runs one
 * AuthApiClient call to completion with LocalAuthServer.Await, and then checks both the parsed
 * result and the request the server recorded. Together the tests pin the wire format: camelCase
 * request fields, PascalCase reply fields, the Bearer header, and paths under
 * LocalAuthServer.BasePath. The Engine collection keeps these tests from running in parallel with
 * the other Engine tests.
 */
using System;
using Authentication;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Authentication
{
    // The sign-in web client: it calls the account service named by WOH_AUTH_API_URL and raises every failure as AuthApiException.
    [Collection("Engine")]
    public class AuthApiClientTests
    {
        public AuthApiClientTests()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void Login_posts_the_recovery_code_and_password_under_the_base_path_and_returns_the_session()
        {
            // The handler ignores the request and always answers 200 with a session token and a
            // null RecoveryCode.
            using var server = new LocalAuthServer(_ => (200, "{\"SessionToken\":\"tok-1\",\"RecoveryCode\":null}"));

            AuthResult result = LocalAuthServer.Await(new AuthApiClient().LoginAsync("WOH-AAAAAAAA-BBBBBBBB-CCCCCCCC", "correct horse battery"));

            Assert.Equal("tok-1", result.SessionToken);
            var sent = Assert.Single(server.Requests);
            Assert.Equal("POST", sent.Method);
            Assert.Equal(LocalAuthServer.BasePath + "/login", sent.Path);
            // Login sends no Authorization header; the recovery code and password in the body are
            // its only credentials.
            Assert.Null(sent.Authorization);
            var body = JObject.Parse(sent.Body);
            Assert.Equal("WOH-AAAAAAAA-BBBBBBBB-CCCCCCCC", (string)body["recoveryCode"]);
            Assert.Equal("correct horse battery", (string)body["password"]);
        }

        [Fact]
        public void The_hero_roster_is_loaded_with_the_session_as_bearer_credential()
        {
            // The roster reply nests the list twice, as Heroes.Heroes, with lower-case hero
            // fields, and the parsed result keeps that shape.
            using var server = new LocalAuthServer(_ => (200,
                "{\"Heroes\":{\"Heroes\":[{\"id\":7,\"name\":\"Arya\",\"accessToken\":\"hero-7\",\"isCurrent\":true}]},\"Error\":null}"));

            HeroRosterResult roster = LocalAuthServer.Await(new AuthApiClient().LoadHeroesAsync("tok-1"));

            var sent = Assert.Single(server.Requests);
            Assert.Equal("GET", sent.Method);
            Assert.Equal(LocalAuthServer.BasePath + "/heroes", sent.Path);
            Assert.Equal("Bearer tok-1", sent.Authorization);
            var hero = Assert.Single(roster.Heroes.Heroes);
            Assert.Equal(7, hero.id);
            Assert.Equal("Arya", hero.name);
            Assert.Equal("hero-7", hero.accessToken);
        }

        [Fact]
        public void A_refused_session_is_raised_with_the_http_status_and_the_body_for_error_codes()
        {
            using var server = new LocalAuthServer(_ => (401, "{\"error\":\"invalid_session\"}"));

            var error = Assert.Throws<AuthApiException>(() => LocalAuthServer.Await(new AuthApiClient().LoadHeroesAsync("stale")));

            Assert.Equal(401, error.StatusCode);
            // The service sent lower-case invalid_session, so HasErrorCode matches without regard
            // to case.
            Assert.True(error.HasErrorCode("INVALID_SESSION"));
            Assert.False(error.HasErrorCode("hero_name_taken"));
            Assert.Contains("HTTP 401", error.Message);
        }

        [Fact]
        public void An_unreachable_service_is_raised_as_a_transport_error_with_status_zero()
        {
            string previous = Environment.GetEnvironmentVariable("WOH_AUTH_API_URL");
            // The client is pointed at a port from FreePort on which no LocalAuthServer is
            // started, so the connection itself fails. The variable is set before the client is
            // built and is restored in finally, so later tests see their own base URL.
            Environment.SetEnvironmentVariable("WOH_AUTH_API_URL", $"http://127.0.0.1:{LocalAuthServer.FreePort()}/auth/api/v1/");
            try
            {
                var error = Assert.Throws<AuthApiException>(() => LocalAuthServer.Await(new AuthApiClient().LoginAsync("code", "password-long-enough")));

                // With no HTTP reply there is no status to report, so StatusCode is 0 and no error
                // code matches.
                Assert.Equal(0, error.StatusCode);
                Assert.StartsWith("Auth API transport error", error.Message);
                Assert.False(error.HasErrorCode("rate_limited"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WOH_AUTH_API_URL", previous);
            }
        }
    }
}
