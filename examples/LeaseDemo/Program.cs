/*
 * Shows one lease name passing between two clients in a fixed order. The first client takes it and
 * the second is refused. After a wait longer than the lease length, the facade is queried, and
 * then the first client revokes so that the second can take it. PrintHolders shows each client's
 * view after every step.
 */
using System;
using System.Threading;
using Torrimex.Navsuite.LeaseManagement;

namespace LeaseDemo
{
    /// <summary>
    /// Two clients compete for one lease: the first holds it while its timer renews it, then
    /// revokes it so the second can take it.
    /// </summary>
    public class Program
    {
        private const string LeaseName = "chart";

        public static void Main()
        {
            TimeSpan leaseLength = TimeSpan.FromSeconds(1);
            LeaseClient first = new LeaseClient("first");
            LeaseClient second = new LeaseClient("second");

            Console.WriteLine("first holds: " + first.HoldLease(LeaseName, leaseLength));
            Console.WriteLine("second holds: " + Describe(second.HoldLease(LeaseName, leaseLength)));
            PrintHolders(first, second);

            // The wait is 2.5 times the one-second lease length, so the query below shows whether
            // the lease outlived its own length.
            Thread.Sleep(TimeSpan.FromSeconds(2.5));
            Console.WriteLine("after 2.5 s, renewed by its timer: " +
                LeaseManagerFacade.QueryLease(LeaseName));
            PrintHolders(first, second);

            // The revoke has to come before the second HoldLease below, which was refused earlier
            // while the first client held the lease.
            first.RevokeHeldLease(LeaseName);
            Console.WriteLine("first revoked the lease");
            Console.WriteLine("second holds: " + Describe(second.HoldLease(LeaseName, leaseLength)));
            PrintHolders(first, second);
        }

        private static string Describe(HeldLease heldLease)
        {
            // HoldLease returns null when another owner holds the lease, so null prints as refused
            // rather than calling ToString on it.
            return heldLease == null ? "refused" : heldLease.ToString();
        }

        private static void PrintHolders(params LeaseClient[] clients)
        {
            foreach (LeaseClient client in clients)
            {
                Console.WriteLine("  {0}: IsLeaseHeld={1}, IsLeaseHeldByOther={2}",
                    client.LeaseOwner.Identifier, client.IsLeaseHeld(LeaseName),
                    client.IsLeaseHeldByOther(LeaseName));
            }
        }
    }
}
