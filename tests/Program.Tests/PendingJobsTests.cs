/*
 * Covers pending jobs through DatabaseHelper and the windows that show them. Each test signs in
 * itself and clears UserSession at its end. Titles carry a new Guid so they do not clash with jobs
 * from other tests. Who recorded a job, and whether a delete is allowed, follow whoever is in
 * UserSession when the call is made.
 */
using System.Data;
using DalleTra;
using DalleTra.Data;
using DalleTra.Views;
using static Program.Tests.FormsTesting;

namespace Program.Tests;

[Collection("Database")]
public sealed class PendingJobsTests
{
    /// <summary>
    /// Returns null once a job is no longer listed, which is how completed and deleted jobs are
    /// detected.
    /// </summary>
    private static DataRow? Job(int id) =>
        DatabaseHelper.GetPendingJobs().Rows.Cast<DataRow>().FirstOrDefault(row => Convert.ToInt32(row["Id"]) == id);

    [Fact]
    public void TheDashboardShowsTheShortcutWithThePendingCount()
    {
        DatabaseFixture.SignInAdmin();
        DatabaseHelper.RecordPendingJob("Shortcut " + Guid.NewGuid(), "Check the counter", "Low");
        using (var main = new MainForm())
        {
            main.Show();
            var shortcut = All(main).OfType<Button>().Single(button => button.Text.StartsWith("Pending Jobs:"));
            Assert.True(shortcut.Visible);
            // The shortcut's caption carries the count of pending jobs.
            Assert.Equal("Pending Jobs: " + DatabaseHelper.GetPendingJobCount(), shortcut.Text);
        }
        UserSession.Clear();
    }

    [Fact]
    public void ARecordedJobIsListedWithItsPriorityAndRecorder()
    {
        DatabaseFixture.SignInAdmin();
        int before = DatabaseHelper.GetPendingJobCount();
        string title = "Repair till " + Guid.NewGuid();
        int id = DatabaseHelper.RecordPendingJob(title, "Drawer sticks", "High");
        DataRow job = Job(id)!;
        Assert.Equal(title, job["Title"]);
        Assert.Equal("High", job["Priority"]);
        // RecordedBy is the signed-in administrator's full name, as given to CreateAdministrator
        // in the fixture.
        Assert.Equal("Mary Wanjiku", job["RecordedBy"]);
        Assert.Equal(before + 1, DatabaseHelper.GetPendingJobCount());
        UserSession.Clear();
    }

    [Fact]
    public void AProgressNoteShowsInThePendingJobsList()
    {
        DatabaseFixture.SignInAdmin();
        int id = DatabaseHelper.RecordPendingJob("Order paper " + Guid.NewGuid(), "Receipt rolls", "Normal");
        DatabaseHelper.AddPendingJobNote(id, "Supplier called");
        // The window takes a callback; an empty lambda is enough here.
        using (var form = new PendingJobsForm(() => { }))
        {
            form.Show();
            var row = Find<DataGridView>(form).Rows.Cast<DataGridViewRow>()
                .Single(r => Convert.ToInt32(((DataRowView)r.DataBoundItem).Row["Id"]) == id);
            // Only the end of the Notes cell is checked: the author's full name followed by the
            // note text.
            Assert.EndsWith("Mary Wanjiku: Supplier called", Convert.ToString(row.Cells["Notes"].Value));
        }
        UserSession.Clear();
    }

    [Fact]
    public void CompletingAJobRemovesItOnce()
    {
        DatabaseFixture.SignInAdmin();
        int id = DatabaseHelper.RecordPendingJob("Clean shelves " + Guid.NewGuid(), "Aisle 3", "Low");
        DatabaseHelper.CompletePendingJob(id);
        Assert.Null(Job(id));
        // Completing the same job a second time throws, so a job is completed only once.
        Assert.Throws<InvalidOperationException>(() => DatabaseHelper.CompletePendingJob(id));
        UserSession.Clear();
    }

    [Fact]
    public void OnlyAnAdministratorDeletesAJobAndGivesAReason()
    {
        string username = "pj" + Guid.NewGuid().ToString("N").Substring(0, 12);
        DatabaseFixture.SignInAdmin();
        // Created while signed in as administrator, then signed in as that plain User to record
        // the job.
        DatabaseHelper.CreateUser(username, "Peter Otieno", "secret123", "User");
        DatabaseFixture.SignIn(username, "secret123");
        int id = DatabaseHelper.RecordPendingJob("Fix door " + Guid.NewGuid(), "Back door hinge", "Normal");
        // The plain user is refused; back as administrator, a whitespace-only reason is refused
        // too, and the job stays listed until a real reason is given.
        Assert.Throws<UnauthorizedAccessException>(() => DatabaseHelper.DeletePendingJob(id, "Not needed"));
        DatabaseFixture.SignInAdmin();
        Assert.Throws<ArgumentException>(() => DatabaseHelper.DeletePendingJob(id, "  "));
        Assert.NotNull(Job(id));
        DatabaseHelper.DeletePendingJob(id, "Not needed");
        Assert.Null(Job(id));
        UserSession.Clear();
    }

    [Fact]
    public void RecordingRefusesABlankTitleAndAnUnknownPriority()
    {
        DatabaseFixture.SignInAdmin();
        int before = DatabaseHelper.GetPendingJobCount();
        Assert.Throws<ArgumentException>(() => DatabaseHelper.RecordPendingJob("   ", "Something", "Normal"));
        Assert.Throws<ArgumentException>(() => DatabaseHelper.RecordPendingJob("Title", "Something", "Urgent"));
        // Neither refused call may add a job, so the count is unchanged.
        Assert.Equal(before, DatabaseHelper.GetPendingJobCount());
        UserSession.Clear();
    }
}
