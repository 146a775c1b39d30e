/*
 * Contract for recording a challenge message identified by a name.
 */
using System;

namespace Ixremex.Application.Services.ChallengeMessages
{
    public interface IChallengeMessagesService
    {
        void AddChallengeMessage(String name);
    }
}
