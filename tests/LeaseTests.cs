/*
 * Checks lease behaviour through LeaseClient and LeaseManagerFacade: granting, repeat requests,
 * refusal to other owners, timer renewal, failed renewal, revocation by owner, expiry, and the two
 * holder queries. Tests that depend on time use lengths of one second or 200 ms and sleep past
 * them. The rest use a one-minute length so that no lease lapses while they run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace Torrimex.Navsuite.LeaseManagement.Tests
{
    /// <summary>
    /// LeaseManager is one instance for the process, so every test uses lease names of its own.
    /// </summary>
    public class LeaseTests
    {
        /// <summary>
        /// One minute is far longer than any test runs, so leases of this length stay valid without
        /// depending on renewal timing.
        /// </summary>
        private static readonly TimeSpan LongLength = TimeSpan.FromMinutes(1);

        [Fact]
        public void HoldLeaseGrantsFreeLeaseReturnsItAgainAndRefusesOtherOwner()
        {
            LeaseClient first = new LeaseClient("hold-first");
            LeaseClient second = new LeaseClient("hold-second");

            HeldLease held = first.HoldLease("hold", LongLength);

            Assert.NotNull(held);
            Assert.True(held.Held);
            // Asking again for a lease the client already holds returns the same HeldLease object,
            // not a new one.
            Assert.Same(held, first.HoldLease("hold", LongLength));
            Assert.Null(second.HoldLease("hold", LongLength));
        }

        [Fact]
        public void HeldLeaseOutlivesItsLengthBecauseTheTimerRenewsIt()
        {
            LeaseClient first = new LeaseClient("renew-first");
            LeaseClient second = new LeaseClient("renew-second");
            HeldLease held = first.HoldLease("renew", TimeSpan.FromSeconds(1));

            // The sleep covers more than two full lease lengths, so the lease can only still be
            // held if it was renewed in between.
            Thread.Sleep(TimeSpan.FromSeconds(2.5));

            Assert.True(held.Held);
            Assert.True(first.IsLeaseHeld("renew"));
            Assert.Null(second.HoldLease("renew", LongLength));
        }

        [Fact]
        public void FailedRenewalRaisesRenewalFailedAndDropsTheLease()
        {
            LeaseClient first = new LeaseClient("fail-first");
            LeaseClient second = new LeaseClient("fail-second");
            HeldLease held = first.HoldLease("fail", TimeSpan.FromSeconds(1));
            ManualResetEvent failed = new ManualResetEvent(false);
            held.RenewalFailed += (sender, e) => failed.Set();

            // The revoke goes around the client and frees the lease for the second owner, so
            // first's next renewal attempt fails.
            LeaseManagerFacade.RevokeLease(held.Lease);
            Assert.NotNull(second.HoldLease("fail", LongLength));

            // Renewal happens away from the test thread, so the test waits up to 10 s for the
            // event instead of checking at once.
            Assert.True(failed.WaitOne(TimeSpan.FromSeconds(10)));
            Assert.False(held.Held);
            Assert.False(first.IsLeaseHeld("fail"));
        }

        [Fact]
        public void RevokeFreesTheLeaseOnlyForItsOwner()
        {
            LeaseClient first = new LeaseClient("revoke-first");
            LeaseClient second = new LeaseClient("revoke-second");
            first.HoldLease("revoke", LongLength);

            // A revoke that names a different owner leaves the lease untouched, and first still
            // owns it.
            LeaseManagerFacade.RevokeLease(new Lease("revoke", LongLength, second.LeaseOwner));
            Assert.Equal(first.LeaseOwner, LeaseManagerFacade.QueryLease("revoke").Owner);

            first.RevokeHeldLease("revoke");
            Assert.NotNull(second.HoldLease("revoke", LongLength));
        }

        [Fact]
        public void UnrenewedLeaseExpires()
        {
            LeaseOwner first = new LeaseOwner(Environment.MachineName, "expire-first");
            LeaseOwner second = new LeaseOwner(Environment.MachineName, "expire-second");
            // Renewing a free lease through the facade, with no LeaseClient, grants it without any
            // timer to keep it alive.
            Assert.True(LeaseManagerFacade.RenewLease(
                new Lease("expire", TimeSpan.FromMilliseconds(200), first)));

            // One second is five times the 200 ms length, so the unrenewed lease has lapsed by the
            // time of the query.
            Thread.Sleep(TimeSpan.FromSeconds(1));

            Assert.Null(LeaseManagerFacade.QueryLease("expire"));
            Assert.True(LeaseManagerFacade.RenewLease(new Lease("expire", LongLength, second)));
        }

        [Fact]
        public void IsLeaseHeldOnlyForTheHolder()
        {
            LeaseClient first = new LeaseClient("held-first");
            LeaseClient second = new LeaseClient("held-second");
            first.HoldLease("held", LongLength);

            Assert.True(first.IsLeaseHeld("held"));
            Assert.False(second.IsLeaseHeld("held"));
            Assert.False(first.IsLeaseHeld("held-unknown"));
        }

        [Fact]
        public void IsLeaseHeldByOtherOnlyForAnotherOwner()
        {
            LeaseClient first = new LeaseClient("other-first");
            HeldLease held = first.HoldLease("other", LongLength);

            Assert.False(first.IsLeaseHeldByOther("other"));
            Assert.True(new LeaseClient("other-second").IsLeaseHeldByOther("other"));
            // A new client created with the same name counts as the same owner, so it does not see
            // the lease as held by another.
            Assert.False(new LeaseClient("other-first").IsLeaseHeldByOther("other"));
            Assert.False(first.IsLeaseHeldByOther("other-unknown"));

            // Equal owners and leases, such as those the server hands back, are found in hash sets.
            Assert.Contains(new LeaseClient("other-first").LeaseOwner,
                new HashSet<LeaseOwner> { first.LeaseOwner });
            Assert.Contains(LeaseManagerFacade.QueryLease("other"), new HashSet<Lease> { held.Lease });
        }
    }
}
