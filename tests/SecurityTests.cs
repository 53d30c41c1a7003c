/*
 * Checks how the vault security context answers permission questions, using rows inserted into the
 * Permissions table of a fresh test vault. Each test opens the vault first and a scoped security
 * context inside it, so both are disposed in reverse order when the test ends. The cases cover a
 * denial inherited by children, batched per-path queries that report their own allowed bits, and
 * answers held fixed for the length of a nested transaction.
 */
using System.Collections.Generic;
using Seagull.Librarian.Core;
using Seagull.Security;
using Xunit;

namespace Seagull.Librarian.Tests
{
    public class SecurityTests
    {
        /// <summary>
        /// Both bits together let a query show a partial grant, where a path keeps List but loses
        /// Delete.
        /// </summary>
        private const uint ListDelete = (uint)( FileSystemPermission.List | FileSystemPermission.Delete );

        private static ScopedSecurityContext Silent()
        {
            return new ScopedSecurityContext( ScopedSecurityContext.UISuppression.WantsRightButtonMenu );
        }

        [Fact]
        public void DeleteDeniedOnAFolderRefusesItAndItsChildrenButNotItsSibling()
        {
            using ( TestVault vault = new TestVault() )
            using ( Silent() )
            {
                // The denial on \Locked reaches \Locked\a.txt only for Delete, while List stays
                // allowed there; \Open, a sibling with no row, keeps Delete.
                vault.Execute( @"insert into [Permissions] ([Path], [DeniedFileSystem]) values ('\Locked', 2)" );
                IVaultSecurityContext context = Vault.GetSecurityContext();

                Assert.False( context.HasPermissions( @"\Locked", FileSystemPermission.Delete, SecurityPermission.Delete, null, null, null ) );
                Assert.False( context.HasPermissions( @"\Locked\a.txt", FileSystemPermission.Delete, 0, null, null, null ) );
                Assert.True( context.HasPermissions( @"\Locked\a.txt", FileSystemPermission.List, 0, null, null, null ) );
                Assert.True( context.HasPermissions( @"\Open", FileSystemPermission.Delete, SecurityPermission.Delete, null, null, null ) );
            }
        }

        [Fact]
        public void QueriesGetTheirOwnAllowedBitsAndSecurityPermissionsSplitIntoAllowedAndPotential()
        {
            using ( TestVault vault = new TestVault() )
            using ( Silent() )
            {
                vault.Execute( @"insert into [Permissions] values ('\B', 2, 2)" );
                var queries = new List<SecurityManager.FileSecurityQuery>
                {
                    new SecurityManager.FileSecurityQuery( @"\A", ListDelete ),
                    new SecurityManager.FileSecurityQuery { path = @"\B\c.txt", requested = ListDelete }
                };
                var details = new VaultSecurityExtraDetails();

                // The call returns false, yet it still writes each query's allowed field and sorts
                // the requested security permissions into details: Write ends up in allowed,
                // Delete in potential.
                Assert.False( VaultSecurityContext.Instance.HasPermissions( null, 0, SecurityPermission.Delete, queries,
                    new[] { SecurityPermission.Write }, details ) );

                Assert.Equal( ListDelete, queries[ 0 ].allowed );
                // \A has no row and keeps both bits, while the row for \B leaves its child only
                // List.
                Assert.Equal( (uint)FileSystemPermission.List, queries[ 1 ].allowed );
                Assert.Equal( new List<SecurityPermission> { SecurityPermission.Write }, details.allowed );
                Assert.Equal( new List<SecurityPermission> { SecurityPermission.Delete }, details.potential );
            }
        }

        [Fact]
        public void ATransactionAnswersFromThePermissionsReadAtItsStartUntilItEnds()
        {
            using ( TestVault vault = new TestVault() )
            using ( Silent() )
            {
                VaultSecurityContext context = VaultSecurityContext.Instance;
                // The two begins nest, and the answers stay as read at the start until the
                // matching outer end.
                context.BeginTransaction();
                context.BeginTransaction();
                Assert.True( context.HasPermissions( @"\A", FileSystemPermission.Delete, 0, null, null, null ) );
                vault.Execute( @"insert into [Permissions] ([Path], [DeniedFileSystem]) values ('\A', 2)" );
                context.EndTransaction();
                // After one end the outer level still holds, so the denial inserted
                // mid-transaction is not yet seen; only the second end makes it count.
                Assert.True( context.HasPermissions( @"\A", FileSystemPermission.Delete, 0, null, null, null ) );
                context.EndTransaction();
                Assert.False( context.HasPermissions( @"\A", FileSystemPermission.Delete, 0, null, null, null ) );
            }
        }
    }
}
