/*
 * These tests run against a real sign-in service, which AuthServiceProcess starts and Dispose
 * stops. They reach it through AuthApiClient and read its database through PlayerDatabase. The
 * first test follows one player from sign-up through hero creation and selection to the dedicated
 * server's CloudServerPlayerRepository, which must see the same hero and keep the state it saves.
 * The second checks the refusals and error codes the client relies on. Every account gets a fresh
 * email and every hero a fresh name, so a run never collides with rows left by earlier runs.
 */
using System;
using System.Linq;
using Authentication;
using Game.Slot.Enum;
using Newtonsoft.Json;
using Program.Tests.Persistence;
using Server.Persistence;
using UnityEngine;
using Xunit;

namespace Program.Tests.Authentication
{
    // The sign-in service (stubs/AuthService) as the client reaches it: accounts, sessions and heroes, the heroes in the store the game server reads.
    [Collection("Engine")]
    public class AuthServiceTests : IDisposable
    {
        private const string Password = "correct horse battery";
        private readonly AuthServiceProcess _service;
        private readonly AuthApiClient _client;

        public AuthServiceTests()
        {
            EngineLoop.Reset();
            // xUnit builds a new instance for each test, so each test gets its own service
            // process.
            _service = new AuthServiceProcess();
            _client = new AuthApiClient();
        }

        public void Dispose() => _service.Dispose();

        private static string NewEmail() => $"player-{Guid.NewGuid():N}@example.invalid";

        [Fact]
        public void A_player_signs_up_signs_in_with_the_recovery_code_and_makes_a_hero_that_the_game_server_loads()
        {
            AuthResult signup = LocalAuthServer.Await(_client.SignUpAsync(Password, NewEmail()));
            // A recovery code is WOH- followed by three dash-separated groups of eight capital
            // letters or digits.
            Assert.Matches("^WOH-[A-Z0-9]{8}-[A-Z0-9]{8}-[A-Z0-9]{8}$", signup.RecoveryCode);
            AuthResult login = LocalAuthServer.Await(_client.LoginAsync(signup.RecoveryCode, Password));
            // Signing in opens a new session rather than handing back the token from sign-up.
            Assert.NotEqual(signup.SessionToken, login.SessionToken);
            LocalAuthServer.Await(_client.ValidateSessionAsync(login.SessionToken));

            string name = PlayerDatabase.NewHeroName();
            var hero = Assert.Single(LocalAuthServer.Await(_client.CreateHeroAsync(login.SessionToken, name, (int)ClassType.Archer)).Heroes.Heroes);
            var roster = LocalAuthServer.Await(_client.SelectHeroAsync(login.SessionToken, hero.id, hero.accessToken));
            Assert.True(roster.Heroes.Heroes.Single().isCurrent);

            // The dedicated server's repository finds the same hero in its roster and keeps its state.
            long account = Convert.ToInt64(PlayerDatabase.Scalar(
                "SELECT account_id FROM auth_sessions WHERE token_hash = SHA2(@token, 256)", ("@token", login.SessionToken)));
            // The account id was found by hashing the token in SQL, because auth_sessions keeps
            // only a SHA-256 hash of each token; the repository is then asked directly for that
            // account.
            var repository = new CloudServerPlayerRepository();
            Assert.True(LocalAuthServer.Await(repository.InitializeAsync()));
            var serverHero = LocalAuthServer.Await(repository.LoadRosterAsync(account)).Heroes.Heroes.Single();
            Assert.Equal((hero.id, name, hero.accessToken, ClassType.Archer, true),
                (serverHero.id, serverHero.name, serverHero.accessToken, serverHero.classType, serverHero.isCurrent));
            var state = LocalAuthServer.Await(repository.LoadHeroStateAsync(account, hero.id));
            state.Status.playerLevel = 3;
            Assert.True(LocalAuthServer.Await(repository.SaveHeroStateAsync(state)));
            // Comparing the JSON of the saved state with that of the reloaded state checks every
            // serialized field without needing equality on the state types.
            Assert.Equal(JsonConvert.SerializeObject(state), JsonConvert.SerializeObject(LocalAuthServer.Await(repository.LoadHeroStateAsync(account, hero.id))));
            // The lobby's roster carries the status the game server saved.
            Assert.Equal(3, LocalAuthServer.Await(_client.LoadHeroesAsync(login.SessionToken)).Heroes.Heroes.Single().status.playerLevel);
        }

        [Fact]
        public void A_taken_hero_name_a_used_email_a_wrong_password_and_an_ended_session_are_refused_with_the_codes_the_client_checks()
        {
            string email = NewEmail();
            string token = LocalAuthServer.Await(_client.SignUpAsync(Password, email)).SessionToken;
            string name = PlayerDatabase.NewHeroName();
            LocalAuthServer.Await(_client.CreateHeroAsync(token, name, (int)ClassType.Mage));

            // The same name in upper case is refused, so hero names are unique without regard to
            // case.
            var taken = Assert.Throws<AuthApiException>(() => LocalAuthServer.Await(_client.CreateHeroAsync(token, name.ToUpperInvariant(), (int)ClassType.Monk)));
            Assert.True(taken.HasErrorCode("hero_name_taken"));
            Assert.False(LocalAuthServer.Await(_client.CheckHeroNameAvailableAsync(token, name)).Available);
            Assert.True(LocalAuthServer.Await(_client.CheckHeroNameAvailableAsync(token, PlayerDatabase.NewHeroName())).Available);

            var used = Assert.Throws<AuthApiException>(() => LocalAuthServer.Await(_client.SignUpAsync(Password, email)));
            Assert.True(used.HasErrorCode("email_already_in_use"));
            var invite = LocalAuthServer.Await(_client.CreateRegistrationInviteAsync());
            // Registering through an invite checks the email in the same way as plain sign-up.
            used = Assert.Throws<AuthApiException>(() => LocalAuthServer.Await(_client.RegisterAsync(invite.InviteCode, Password, email)));
            Assert.True(used.HasErrorCode("email_already_in_use"));

            string recoveryCode = LocalAuthServer.Await(_client.RegisterAsync(invite.InviteCode, Password, NewEmail())).RecoveryCode;
            // An account made from an invite takes the invite code as its recovery code.
            Assert.Equal(invite.InviteCode, recoveryCode);
            // A wrong password gives 401, the same status as an ended session.
            Assert.Equal(401, Assert.Throws<AuthApiException>(() => LocalAuthServer.Await(_client.LoginAsync(recoveryCode, Password + "!"))).StatusCode);

            LocalAuthServer.Await(_client.LogoutAsync(token));
            // After logout, the old token is refused like any unknown session.
            Assert.Equal(401, Assert.Throws<AuthApiException>(() => LocalAuthServer.Await(_client.LoadHeroesAsync(token))).StatusCode);
        }
    }
}
