/*
 * Gets Office 365 tokens through MSAL, either interactively or silently from a cached token store,
 * and hands each result to a shared Office365Credentials object. The serialized cache moves
 * through one byte array field. RefreshTokenSilentlyAsync loads that field from the credentials,
 * the before-access callback feeds it into MSAL, and the after-access callback replaces it with
 * MSAL's updated serialization. SetGlobalCredentials then stores the result, the array and the
 * format name. Silent refresh falls back to interactive sign-in when MSAL requires user
 * interaction, and only logs other errors.
 */
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Authentication
    {
        private readonly Office365Credentials m_globalCredentials;
        private byte[] m_tokenCacheAsByteArray;

        private const string CACHE_FORMAT = "MsalV3";

        public Office365Authentication(Office365Credentials globalCredentials)
        {
            this.m_globalCredentials = globalCredentials;
        }

        public async Task AuthenticateAsync()
        {
            // Accepts accounts from any Azure AD organisation, with authority validation on.
            var msalApp = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                .WithAuthority(AadAuthorityAudience.AzureAdMultipleOrgs, true)
                .WithRedirectUri(AuthenticationConstants.ReplyUri)
                .Build();

            // No before-access callback is set here, so the stored cache is not loaded and the
            // field is overwritten with whatever MSAL writes after sign-in.
            msalApp.UserTokenCache.SetAfterAccess(this.AfterAccessNotification);

            var authResult = await msalApp.AcquireTokenInteractive(AuthenticationConstants.GraphScopes).ExecuteAsync();

            // Save values to global credentials.
            this.m_globalCredentials.SetGlobalCredentials(authResult, this.m_tokenCacheAsByteArray, CACHE_FORMAT);
        }

        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate)
        {
            try
            {
                // Pull values from global credentials (if we have global credentials that is).
                this.m_tokenCacheAsByteArray = this.m_globalCredentials.TokenCacheOffice365;

                if (shouldAuthenticate)
                {
                    await this.AuthenticateAsync().ConfigureAwait(false);
                }
                else
                {
                    var msalApp = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                        .WithRedirectUri(AuthenticationConstants.ReplyUri)
                        .Build();

                    // Registered before GetAccountsAsync so the stored cache is loaded and its
                    // accounts can be listed.
                    msalApp.UserTokenCache.SetBeforeAccess(this.BeforeAccessNotification);

                    IEnumerable<IAccount> accounts = await msalApp.GetAccountsAsync().ConfigureAwait(false);

                    msalApp.UserTokenCache.SetAfterAccess(this.AfterAccessNotification);

                    // With no cached account, FirstOrDefault gives null and MSAL throws
                    // MsalUiRequiredException, which leads to interactive sign-in.
                    AuthenticationResult authResult = await msalApp.AcquireTokenSilent(AuthenticationConstants.GraphScopes,
                        accounts.FirstOrDefault())
                    .ExecuteAsync();

                    // Save values to global credentials.
                    this.m_globalCredentials.SetGlobalCredentials(authResult, this.m_tokenCacheAsByteArray, CACHE_FORMAT);
                }
            }
            catch (MsalUiRequiredException)
            {
                // Exceptions from this interactive attempt are not caught by the handler below and
                // reach the caller.
                await this.AuthenticateAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Other failures are swallowed, leaving the global credentials unchanged.
                ApplicationLog.WriteError(ex);
            }
        }

        private void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            if (this.m_tokenCacheAsByteArray != null)
            {
                try
                {
                    // Load using MSAL V3
                    args.TokenCache.DeserializeMsalV3(this.m_tokenCacheAsByteArray);
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                    // An ADAL V3 cache is tried next; if both formats fail, MSAL starts with an
                    // empty cache.
                    try
                    {
                        // Load using Adal V3
                        args.TokenCache.DeserializeAdalV3(this.m_tokenCacheAsByteArray);
                    }
                    catch (Exception ex2)
                    {
                        ApplicationLog.WriteError(ex2);
                    }
                }
            }
        }

        private void AfterAccessNotification(Microsoft.Identity.Client.TokenCacheNotificationArgs args)
        {
            // if the access operation resulted in a cache update
            if (args.HasStateChanged)
            {
                // Always serialized as MSAL V3, matching CACHE_FORMAT, so a cache loaded from ADAL
                // data is saved in MSAL form.
                this.m_tokenCacheAsByteArray = args.TokenCache.SerializeMsalV3();
            }
        }
    }
}
