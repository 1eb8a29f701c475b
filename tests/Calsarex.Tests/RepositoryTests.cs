/*
 * Exercises the generic repository against the shared database: inserting, reading, updating, soft
 * and hard deletion, paging, the argument conventions callers rely on, an entity read back through
 * its Id column, and a transaction spanning two repositories. Each test tags its rows with a
 * random prefix, so counts and pages only see rows made in that run.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Calsarex.Component.DataExport.Model;
using Calsarex.Repository;
using Calsarex.Security.Domain;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    public class RepositoryTests
    {
        /// <summary>
        /// These empty subclasses give each entity a concrete repository that is built directly
        /// with no arguments.
        /// </summary>
        private class UsersDb : DbBase<Users> { }

        private class RolesDb : DbBase<Roles> { }

        private static Users NewUser(string loginName)
        {
            return new Users { LoginName = loginName, RealName = "张三", CreateDate = DateTime.Now, UpdateDate = DateTime.Now, LastLoginTime = DateTime.Now };
        }

        [Fact]
        public void CreateReadUpdateSoftDeleteAndPageThroughAService()
        {
            var users = new UsersDb();
            // Eight hex digits of a new GUID keep these LoginName values apart from rows left by
            // earlier runs.
            string p = "crud" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var first = NewUser(p + "1");
            // Insert returns the new key and also writes it back into first.UserId, which the
            // later reads use.
            int key = Convert.ToInt32(users.Insert(first));
            Assert.True(key > 0);
            Assert.Equal(key, first.UserId);
            for (int i = 2; i <= 5; i++) users.Save(NewUser(p + i));

            var read = users.SingleOrDefault(first.UserId);
            Assert.Equal("张三", read.RealName);
            Assert.False(read.IsDel);
            read.RealName = "李四";
            Assert.Equal(1, users.Update(read));
            Assert.Equal("李四", users.FirstOrDefault("where LoginName=@0", p + "1").RealName);
            Assert.Null(users.SingleOrDefault(-1));

            // Update with a clause starting at SET runs that clause as given. Setting IsDel=1 here
            // is a soft delete, because SingleOrDefault still returns the row afterwards.
            Assert.Equal(1, users.Update("SET IsDel=1 WHERE UserId=@0", first.UserId));
            Assert.True(users.SingleOrDefault(first.UserId).IsDel);
            // With p1 soft-deleted, four active rows remain. The call takes only a WHERE clause,
            // not a full SELECT.
            Assert.Equal(4, users.Query(" WHERE IsDel=0 AND LoginName LIKE @0", p + "%").Count());
            // The raw count has no IsDel filter, so it still includes the soft-deleted row and
            // gives 5.
            Assert.Equal(5, users.ExecuteScalar<int>("SELECT COUNT(*) FROM Calsarex_Sec_Users WHERE LoginName LIKE @0", p + "%"));

            // Worked page: the active rows sorted by LoginName are p2, p3, p4, p5. Page 2 of size
            // 3 starts at the fourth row, so it holds only p5, while TotalItems is 4.
            Page<Users> page = users.Page(2, 3, "WHERE IsDel=0 AND LoginName LIKE @0 Order By LoginName", p + "%");
            Assert.Equal(4, page.TotalItems);
            Assert.Equal(new[] { p + "5" }, page.Items.Select(u => u.LoginName));
            // This untyped paging query returns its rows in a DataSet. It has no IsDel filter, so
            // its total is 5 and page 1 holds 3 rows.
            PageDataSet set = DbHelper.CurrentDb.Query(1, 3, "SELECT LoginName FROM Calsarex_Sec_Users WHERE LoginName LIKE @0 ORDER BY LoginName", p + "%");
            Assert.Equal(5, set.TotalItems);
            Assert.Equal(3, set.Items.Tables[0].Rows.Count);

            Assert.Equal(1, users.Delete(read));
            Assert.Equal(4, users.GetList().Count(u => u.LoginName.StartsWith(p)));
        }

        [Fact]
        public void ParameterConventionsJobsRelyOn()
        {
            var users = new UsersDb();
            string p = "args" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Three fresh users; their keys are kept in insertion order for the IN-list checks
            // below.
            int[] ids = Enumerable.Range(1, 3).Select(i => Convert.ToInt32(users.Insert(NewUser(p + i)))).ToArray();

            // An int array passed as one argument is expanded into the IN list, and the next
            // argument still binds to @1.
            Assert.Equal(2, users.Query<Users>("WHERE UserId IN (@0) AND LoginName LIKE @1", new[] { ids[0], ids[2] }, p + "%").Count());
            // The same placeholder may appear twice, and it binds the same value both times.
            Assert.Single(users.Query("WHERE LoginName=@0 OR RealName=@0", p + "2"));
            // A doubled @ in the SQL text reaches the database as a single @, as the read-back on
            // the next line shows.
            users.Execute("UPDATE Calsarex_Sec_Users SET Email='a@@b.com' WHERE UserId=@0", ids[1]);
            Assert.Equal("a@b.com", users.ExecuteScalar<string>("SELECT Email FROM Calsarex_Sec_Users WHERE UserId=@0", ids[1]));
            // A byte array is not expanded like other sequences: it binds as one binary value
            // whose LENGTH is 3.
            Assert.Equal(3, users.ExecuteScalar<int>("SELECT LENGTH(@0)", new byte[] { 1, 2, 3 }));

            // A dictionary-shaped argument supplies a named parameter, matched by its key against
            // @Œwhere0 in the SQL.
            IDictionary<string, object> named = new ExpandoObject();
            named.Add("Œwhere0", p + "3");
            Assert.Equal(ids[2], Convert.ToInt32(DbHelper.CurrentDb.Query("SELECT UserId FROM Calsarex_Sec_Users WHERE LoginName=@Œwhere0", named).Tables[0].Rows[0][0]));
            // A lazy IEnumerable such as ids.Take(2) is expanded as well, and Query<string> maps
            // the single column straight to strings.
            Assert.Equal(new[] { p + "1", p + "2" }, users.Query<string>("SELECT LoginName FROM Calsarex_Sec_Users WHERE UserId IN (@0) ORDER BY UserId", ids.Take(2)));

            // Sql.Builder collects the clause together with its ordered arguments, and SQL and
            // Arguments are passed to Query as they are. Excluding ids[0] and ordering by UserId
            // descending leaves ids[2] then ids[1].
            Sql sql = Sql.Builder.Where("LoginName LIKE @0 AND UserId<>@1", p + "%", ids[0]).OrderBy("UserId DESC");
            Assert.Equal(new[] { ids[2], ids[1] }, users.Query<Users>(sql.SQL, sql.Arguments).Select(u => u.UserId));
        }

        [Fact]
        public void EntityWithoutTableNameUsesItsClassNameAndId()
        {
            var script = new DataExportScript { Title = "导出", SqlScript = "SELECT 1", CreateDate = DateTime.Now, UpdateDate = DateTime.Now };
            // Insert writes the generated key into script.Id. The page query then finds the row
            // through the Id and IsDel columns.
            int id = Convert.ToInt32(DbHelper.CurrentDb.Insert(script));
            Assert.Equal(id, script.Id);
            Page<DataExportScript> page = DbHelper.CurrentDb.Page<DataExportScript>(1, 10, " WHERE IsDel=0 AND Id=@0 ORDER BY Id", id);
            Assert.Equal("导出", page.Items.Single().Title);
        }

        [Fact]
        public void TransactionOverTwoServicesRollsBackAsAWhole()
        {
            var users = new UsersDb();
            var roles = new RolesDb();
            string p = "tx" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The transaction is begun on users, yet roles.Insert below must join it, because the
            // rollback removes the role too.
            users.BeginTransaction();
            try
            {
                var role = new Roles { RoleName = p, CreateDate = DateTime.Now, UpdateDate = DateTime.Now };
                roles.Insert(role);
                // This second Begin, through the other repository, nests inside the first. Its
                // Complete does not end the outer transaction, which is still rolled back later.
                roles.BeginTransaction();
                var user = NewUser(p);
                user.RolesId = role.RoleId;
                users.Insert(user);
                roles.CompleteTransaction();
                // Inside the open transaction, the inserted user is already visible.
                Assert.Equal(1, users.ExecuteScalar<int>("SELECT COUNT(*) FROM Calsarex_Sec_Users WHERE LoginName=@0", p));
                throw new InvalidOperationException();
            }
            catch (InvalidOperationException)
            {
                // Aborting through users undoes both the role and the user.
                users.AbortTransaction();
            }
            Assert.Equal(0, roles.ExecuteScalar<int>("SELECT COUNT(*) FROM Calsarex_Sec_Roles WHERE RoleName=@0", p));
            Assert.Null(users.FirstOrDefault("WHERE LoginName=@0", p));
        }
    }
}
