using Bralera.DataProvider.Api;
using Bralera.DataProvider.Api.Requests.Custom;
using Bralera.DataProvider.Api.Requests.Generic;
using Bralera.DataProvider.AmpliDb.Shared.Model;
using Bralera.DataProvider.AmpliDbServer.Context;
using Bralera.DataProvider.Service;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ObdeVex.Domain;
using Xunit;

namespace Bralera.DataProvider.AmpliDbServer.Tests;

/// <summary>
/// Drives the repositories through IDataService as a caller does, each step in a new scope, and
/// checks the stored rows, the views and the functions that the migration creates.
/// </summary>
public class RepositoryTests : IClassFixture<DatabaseFixture>
{
    /// <summary>
    /// Stored times can come back up to a millisecond off the in-memory values, so time comparisons
    /// allow that much.
    /// </summary>
    private static readonly TimeSpan DbPrecision = TimeSpan.FromMilliseconds(1);
    /// <summary>
    /// One fixture, and so one database, is shared by every test in this class. Each test filters
    /// on its own Guids, names or company, and none may rely on row counts.
    /// </summary>
    private readonly DatabaseFixture fixture;

    public RepositoryTests(DatabaseFixture fixture)
    {
        this.fixture = fixture;
    }

    [Fact]
    public void Migrate_CreatesViewsFunctionsAndHseOrderTable()
    {
        // EF Core's SqlQuery for a scalar type reads a column named Value, hence the alias in
        // every raw query.
        var views = Db(db => db.Database.SqlQuery<string>($"SELECT TABLE_NAME AS Value FROM information_schema.VIEWS WHERE TABLE_SCHEMA = DATABASE()").ToList());
        var functions = Db(db => db.Database.SqlQuery<string>($"SELECT ROUTINE_NAME AS Value FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE()").ToList());
        var hseOrderRows = Db(db => db.Database.SqlQuery<long>($"SELECT COUNT(*) AS Value FROM HseOrder").Single());

        // Names are compared in lower case so the test does not depend on the letter case the
        // server reports.
        Assert.Equal(
            new[] { "extendedpatientscustomattributesnamesandvaluesview", "extendedpatientsview", "indicatorsview", "patientidentifierview", "patientsuggestiondataview" },
            views.Select(view => view.ToLowerInvariant()).Order());
        Assert.Equal(new[] { "getlasttest", "getmaxptaorder" }, functions.Select(function => function.ToLowerInvariant()).Order());
        // The migration must seed exactly 144 HseOrder rows.
        Assert.Equal(144, hseOrderRows);
    }

    [Fact]
    public async Task Patient_InsertGetUpdateSoftDeleteAndPermanentDelete()
    {
        // Insert returns the stored entities with Guid, CreateDate and UpdateDate filled in.
        var patient = Service(service => service.Insert(NewPatient("Smith")))[0];
        Assert.NotEqual(Guid.Empty, patient.Guid);
        Assert.NotEqual(default, patient.CreateDate);
        Assert.Equal(patient.CreateDate, patient.UpdateDate);

        patient.LastName = "Smythe";
        await ServiceAsync(service => service.UpdateAsync(patient));
        var stored = Service(service => service.Get<AmpliDbPatient>(item => item.Guid == patient.Guid)).Single();
        Assert.Equal("Smythe", stored.LastName);
        Assert.Equal(patient.CreateDate, stored.CreateDate, DbPrecision);
        // An update must move UpdateDate forward and leave CreateDate as inserted.
        Assert.True(stored.UpdateDate > stored.CreateDate);

        // Delete by Guid is a soft delete. The row drops out of a plain Get but is still found
        // with IncludeDeletedEntities.
        Service(service => service.Delete<AmpliDbPatient>(patient.Guid));
        var withDeleted = new SearchCriteria<AmpliDbPatient> { Predicate = item => item.Guid == patient.Guid, IncludeDeletedEntities = true };
        Assert.Empty(Service(service => service.Get<AmpliDbPatient>(item => item.Guid == patient.Guid)));
        var deleted = Service(service => service.Get(withDeleted)).Single();
        Assert.True(deleted.IsDeleted);
        Assert.NotNull(deleted.DeletionTimestamp);

        // Only ShouldDeletePermanently removes the row, so even the include-deleted search comes
        // back empty.
        Service(service => service.Delete<AmpliDbPatient>(new DeleteRequest { EntityGuids = new[] { patient.Guid }, ShouldDeletePermanently = true }));
        Assert.Empty(Service(service => service.Get(withDeleted)));
    }

    [Fact]
    public async Task DeletingPatient_SoftDeletesItsSessionsAndTheirTests()
    {
        var (patient, session) = NewPatientWithSession("Cascade");
        var test = (await ServiceAsync(service => service.InsertAsync(session, new AmpliDbTest { SessionGuid = session.Guid, TimeOfTest = DateTime.Now })))[0];

        await ServiceAsync(service => service.DeleteAsync<AmpliDbPatient>(patient.Guid));

        // IgnoreQueryFilters lets the query see soft-deleted rows. Without it, Single would throw
        // instead of showing IsDeleted.
        Assert.True(Db(db => db.Sessions.IgnoreQueryFilters().Single(item => item.Guid == session.Guid).IsDeleted));
        Assert.True(Db(db => db.Tests.IgnoreQueryFilters().Single(item => item.Guid == test.Guid).IsDeleted));
        Assert.Empty(Service(service => service.Get<AmpliDbTest>(session, item => item.SessionGuid == session.Guid)));
    }

    [Fact]
    public void PagePatients_ReturnsTheRequestedPageInNameOrder()
    {
        // A company unique to this run keeps rows from other tests out of the page.
        var company = Guid.NewGuid().ToString("N");
        Service(service => service.Insert(new[] { "E", "C", "A", "D", "B" }.Select(name => NewPatient(name, company)).ToArray()));

        // PageIndex counts from zero. Sorted, the names are A B C D E; with two per page, page 0
        // is A, B and page 1 is C, D.
        var page = Service(service => service.Get(new PagePatientsRequest<AmpliDbPatient> { Predicate = item => item.Company == company, PageIndex = 1, PageSize = 2 }));

        Assert.Equal(new[] { "C", "D" }, page.Select(item => item.LastName));
    }

    [Fact]
    public void Tests_InsertedAndSearchedWithinSession()
    {
        var (_, session) = NewPatientWithSession("Tests");
        var (_, otherSession) = NewPatientWithSession("Other");
        // This test belongs to another session and must not show up in the search below.
        Service(service => service.Insert(otherSession, new AmpliDbTest { SessionGuid = otherSession.Guid, TimeOfTest = DateTime.Now }));

        Service(service => service.Insert(session,
            new AmpliDbTest { SessionGuid = session.Guid, TimeOfTest = DateTime.Now.AddDays(-1) },
            new AmpliDbTest { SessionGuid = session.Guid, TimeOfTest = DateTime.Now }));
        var found = Service(service => service.Get<AmpliDbTest>(session, item => item.SessionGuid == session.Guid));
        var loaded = Service(service => service.Get<AmpliDbSession>(item => item.Guid == session.Guid)).Single();

        Assert.Equal(2, found.Length);
        // Loading a session must include its Tests collection.
        Assert.Equal(2, loaded.Tests.Count);
    }

    [Fact]
    public void SessionUserAndExaminer_LinkExistingRowsAndLoadTheirRelations()
    {
        var examiner = Service(service => service.Insert(new AmpliDbExaminer()))[0];
        var user = Service(service => service.Insert(new AmpliDbUser { ExaminerGuid = examiner.Guid }))[0];
        var patient = Service(service => service.Insert(NewPatient("Examined")))[0];
        // The session below is inserted with a graph that holds an existing examiner and user. The
        // count check further down proves they were attached, not inserted again.
        examiner.User = user;

        var session = Service(service => service.Insert(new AmpliDbSession { PatientGuid = patient.Guid, Examiner = examiner }))[0];
        // The navigation is cleared and the key set instead, so the update links the user by Guid
        // alone.
        examiner.User = null;
        examiner.UserGuid = user.Guid;
        Service(service => service.Update(examiner));

        var loadedSession = Service(service => service.Get<AmpliDbSession>(item => item.Guid == session.Guid)).Single();
        var loadedUser = Service(service => service.Get<AmpliDbUser>(item => item.Guid == user.Guid)).Single();
        Assert.Equal(examiner.Guid, loadedSession.Examiner.Guid);
        Assert.Equal(user.Guid, loadedUser.Examiner.UserGuid);
        Assert.Equal(1, Db(db => db.Examiners.Count(item => item.Guid == examiner.Guid)));

        Service(service => service.Delete<AmpliDbUser>(user.Guid));
        Assert.Empty(Service(service => service.Get<AmpliDbUser>(item => item.Guid == user.Guid)));
        Service(service => service.Delete<AmpliDbExaminer>(examiner.Guid));
        Assert.Empty(Service(service => service.Get<AmpliDbExaminer>(item => item.Guid == examiner.Guid)));
        // Deleting the user does not take the examiner's row with it. The soft-deleted examiner is
        // still one row when deleted rows are included.
        Assert.Single(Service(service => service.Get(new SearchCriteria<AmpliDbExaminer> { Predicate = item => item.Guid == examiner.Guid, IncludeDeletedEntities = true })));
    }

    [Fact]
    public void InstrumentVerification_LoadsExaminerAndHidesDeletedRows()
    {
        var examiner = Service(service => service.Insert(new AmpliDbExaminer()))[0];
        var verification = Service(service => service.Insert(new AmpliDbInstrumentVerification { ExaminerGuid = examiner.Guid }))[0];

        Assert.Equal(examiner.Guid, Service(service => service.Get<AmpliDbInstrumentVerification>(item => item.Guid == verification.Guid)).Single().Examiner.Guid);

        verification.ExaminerGuid = null;
        Service(service => service.Update(verification));
        Service(service => service.Delete<AmpliDbInstrumentVerification>(verification.Guid));

        Assert.DoesNotContain(Service(service => service.Get<AmpliDbInstrumentVerification>()), item => item.Guid == verification.Guid);
        Assert.Contains(Service(service => service.Get(new SearchCriteria<AmpliDbInstrumentVerification> { IncludeDeletedEntities = true })), item => item.Guid == verification.Guid);
        // .Result is needed here because Service disposes its scope on return. A task awaited
        // outside it would run against a disposed context.
        Assert.Contains(Service(service => service.GetAsync(new SearchCriteria<AmpliDbInstrumentVerification> { IncludeDeletedEntities = true }).Result), item => item.Guid == verification.Guid);
        var deleted = Service(service => service.Get(new SearchCriteria<AmpliDbInstrumentVerification> { Predicate = item => item.Guid == verification.Guid, IncludeDeletedEntities = true })).Single();
        Assert.Null(deleted.ExaminerGuid);
    }

    [Fact]
    public void DeletingAnExaminer_KeepsItsSessions()
    {
        var examiner = Service(service => service.Insert(new AmpliDbExaminer()))[0];
        var patient = Service(service => service.Insert(NewPatient("ExaminerDeleted")))[0];
        var session = Service(service => service.Insert(new AmpliDbSession { PatientGuid = patient.Guid, ExaminerGuid = examiner.Guid }))[0];

        Service(service => service.Delete<AmpliDbExaminer>(examiner.Guid));
        // A soft-deleted examiner leaves its sessions visible.
        Assert.Single(Service(service => service.Get<AmpliDbSession>(item => item.Guid == session.Guid)));

        Service(service => service.Delete<AmpliDbExaminer>(new DeleteRequest { EntityGuids = new[] { examiner.Guid }, ShouldDeletePermanently = true }));
        // A permanent delete keeps the session but clears its ExaminerGuid.
        Assert.Null(Service(service => service.Get<AmpliDbSession>(item => item.Guid == session.Guid)).Single().ExaminerGuid);
    }

    [Fact]
    public void DeletingAnIndicator_KeepsTheTestsOtherIndicators()
    {
        var (_, test) = NewPatientWithIndicators(new AmpliDbHseIndicator { LeftHseCat = 1, RightHseCat = 1 }, 10, 15);
        var hseGuid = test.IndicatorsProxy.AmpliDbHseIndicator.Guid;

        // Permanently deleting one indicator only clears the proxy's link to it. The other
        // indicators stay.
        Service(service => service.Delete<AmpliDbHseIndicator>(new DeleteRequest { EntityGuids = new[] { hseGuid }, ShouldDeletePermanently = true }));

        var proxy = Service(service => service.Get<AmpliDbIndicatorsProxy>(item => item.TestGuid == test.Guid)).Single();
        Assert.Null(proxy.HseIndicatorGuid);
        Assert.Equal(15, proxy.AmpliDbPtaIndicator.PtaRight);
    }

    [Fact]
    public void Indicators_FeedIndicatorsViewExtendedPatientsViewAndFunctions()
    {
        var (mild, mildTest) = NewPatientWithIndicators(new AmpliDbHseIndicator { LeftHseCat = 1, RightHseCat = 1, HseCat4 = false, UnilateralHearingLoss = false }, 10, 15);
        var (severe, severeTest) = NewPatientWithIndicators(new AmpliDbHseIndicator { LeftHseCat = 2, RightHseCat = 3, HseCat4 = true, Cat4Ear = Ear.Left, UnilateralHearingLoss = true }, 120, 110);
        var session = Service(service => service.Get<AmpliDbSession>(item => item.PatientGuid == severe.Guid)).Single();
        // An older test for the same patient checks that GetLastTest and LastUpdateOfTests pick
        // the newest test, not just any test.
        Service(service => service.Insert(session, new AmpliDbTest { SessionGuid = session.Guid, TimeOfTest = DateTime.Now.AddYears(-1) }));

        var proxy = Service(service => service.Get<AmpliDbIndicatorsProxy>(item => item.TestGuid == severeTest.Guid)).Single();
        var views = Service(service => service.Get<AmpliDbExtendedPatientView>(item => item.Guid == mild.Guid || item.Guid == severe.Guid));
        var mildView = views.Single(item => item.Guid == mild.Guid);
        var severeView = views.Single(item => item.Guid == severe.Guid);
        // The interpolated Guid is sent as a parameter, not spliced into the SQL text.
        var lastTest = Db(db => db.Database.SqlQuery<Guid>($"SELECT GetLastTest({severe.Guid}) AS Value").Single());
        var maxPtaOrder = Db(db => db.Database.SqlQuery<int?>($"SELECT GetMaxPtaOrder() AS Value").Single());
        var indicatorsViewPtaOrder = Db(db => db.Database.SqlQuery<long?>($"SELECT PtaOrder AS Value FROM IndicatorsView WHERE TestGuid = {severeTest.Guid}").Single());

        Assert.Equal(110, proxy.AmpliDbPtaIndicator.PtaRight);
        Assert.Equal((short)3, proxy.AmpliDbHseIndicator.RightHseCat);
        Assert.NotNull(proxy.AmpliDbNihlIndicator);
        Assert.NotNull(proxy.AmpliDbPhlIndicator);
        Assert.NotNull(proxy.AmpliDbPulheemsIndicator);
        Assert.NotNull(proxy.AmpliDbFireServiceIndicator);
        // Severe gives "2L 3R 4L U": left cat 2, right cat 3, cat 4 on the left ear, and U for
        // unilateral. Mild gives "1L 1R" followed by two spaces, where the empty cat-4 and
        // unilateral parts would be.
        Assert.Equal("2L 3R 4L U", severeView.Hse);
        Assert.Equal("1L 1R  ", mildView.Hse);
        Assert.True(severeView.HseOrder > mildView.HseOrder);
        Assert.Equal((120d, 110d, 42.5d), (severeView.PtaLeft!.Value, severeView.PtaRight!.Value, severeView.Phl!.Value));
        // Joined 15 Jan 2020 and left 1 Jul 2021 gives 12 × (2021 − 2020) + (7 − 1) = 18. The day
        // of the month is not counted; whole months would give 17.
        Assert.Equal(18, severeView.LengthOfServiceMonths);
        Assert.Equal(severeTest.TimeOfTest, severeView.LastUpdateOfTests!.Value, DbPrecision);
        Assert.Equal(severeTest.Guid, lastTest);
        // This holds only while no other test stores a PTA above 120/110, since every test writes
        // to the same database.
        Assert.Equal(maxPtaOrder, severeView.PtaOrder);
        Assert.Equal(maxPtaOrder, indicatorsViewPtaOrder);
        Assert.True(mildView.PtaOrder < severeView.PtaOrder);
    }

    [Fact]
    public void CustomAttributeValues_AreInsertedOrUpdatedAndShownInExtendedPatientsView()
    {
        var patient = Service(service => service.Insert(NewPatient("Attributed")))[0];
        var name = "Region" + Guid.NewGuid().ToString("N");
        var attribute = Service(service => service.Insert(new AmpliDbPatientCustomAttribute { Name = name }))[0];
        var value = new AmpliDbPatientCustomAttributeValue { PatientGuid = patient.Guid, AttributeGuid = attribute.Guid, Value = "North" };

        // With no row yet, Update inserts the value. The second Update must change that same row,
        // as the Single check below requires.
        Service(service => service.Update(value));
        value.Value = "South";
        Service(service => service.Update(value));

        Assert.Single(Service(service => service.Get<AmpliDbPatientCustomAttribute>(item => item.Name == name)));
        Assert.Equal("South", Service(service => service.Get<AmpliDbPatientCustomAttributeValue>(item => item.PatientGuid == patient.Guid)).Single().Value);
        var customAttributes = Service(service => service.Get<AmpliDbExtendedPatientView>(item => item.Guid == patient.Guid)).Single().CustomAttributes;
        // The view's JSON puts a space after each colon. These checks rely on that spacing.
        Assert.Contains($"\"Name\": \"{name}\"", customAttributes);
        Assert.Contains("\"Value\": \"South\"", customAttributes);
    }

    [Fact]
    public void PatientIdentifierAndSuggestionViews_ShowPatientRows()
    {
        var patient = NewPatient("Viewed", "Acme");
        // The Guid is read back from this same object, so Insert must set it on the instance
        // passed in.
        Service(service => service.Insert(patient));

        var suggestion = Service(service => service.Get<AmpliDbPatientSuggestionDataView>(item => item.Guid == patient.Guid)).Single();
        Service(service => service.Delete<AmpliDbPatient>(patient.Guid));
        var identifiers = Service(service => service.Get(new SearchCriteria<AmpliDbPatientIdentifierView> { Predicate = item => item.Guid == patient.Guid, IncludeDeletedEntities = true }));

        Assert.Equal("Acme", suggestion.Company);
        Assert.Equal(patient.PatientIdentifier, identifiers.Single().PatientIdentifier);
        Assert.True(identifiers.Single().IsDeleted);
        // The identifier view keeps deleted patients with IsDeleted set. A plain Get hides them.
        Assert.Empty(Service(service => service.Get<AmpliDbPatientIdentifierView>(item => item.Guid == patient.Guid)));
    }

    [Fact]
    public void UniqueNames_IgnoreLetterCase()
    {
        // Hex letters in the Guid make the upper- and lower-case forms differ in .NET. The
        // database must still treat them as the same key.
        var identifier = "Id-" + Guid.NewGuid().ToString("N");
        var name = "Attribute" + Guid.NewGuid().ToString("N");
        Service(service => service.Insert(new AmpliDbPatient { PatientIdentifier = identifier.ToUpperInvariant() }));
        Service(service => service.Insert(new AmpliDbPatientCustomAttribute { Name = name.ToUpperInvariant() }));

        Assert.Throws<DbUpdateException>(() => Service(service => service.Insert(new AmpliDbPatient { PatientIdentifier = identifier.ToLowerInvariant() })));
        Assert.Throws<DbUpdateException>(() => Service(service => service.Insert(new AmpliDbPatientCustomAttribute { Name = name.ToLowerInvariant() })));
    }

    [Fact]
    public void EmptyOrUnknownRequests_AreRefused()
    {
        // An insert, update or delete with no items is refused. Deleting a session by a Guid that
        // matches no row throws ArgumentNullException.
        Assert.Throws<ArgumentOutOfRangeException>(() => Service(service => service.Insert<AmpliDbQuestionAnswer>()));
        Assert.Throws<ArgumentOutOfRangeException>(() => Service(service => service.Update<AmpliDbPatient>()));
        Assert.Throws<ArgumentOutOfRangeException>(() => Service(service => service.Delete<AmpliDbPatient>()));
        Assert.Throws<ArgumentNullException>(() => Service(service => service.Delete<AmpliDbSession>(Guid.NewGuid())));
        // An empty update of custom attribute values is the one empty request that passes without
        // an exception.
        Service(service => service.Update<AmpliDbPatientCustomAttributeValue>());
    }

    private static AmpliDbPatient NewPatient(string lastName, string? company = null)
    {
        // A fresh identifier each time keeps the unique PatientIdentifier from colliding across
        // tests.
        return new AmpliDbPatient { PatientIdentifier = Guid.NewGuid().ToString(), LastName = lastName, Company = company };
    }

    private (AmpliDbPatient Patient, AmpliDbSession Session) NewPatientWithSession(string lastName)
    {
        var patient = Service(service => service.Insert(NewPatient(lastName)))[0];
        var session = Service(service => service.Insert(new AmpliDbSession { PatientGuid = patient.Guid }))[0];
        return (patient, session);
    }

    private (AmpliDbPatient Patient, AmpliDbTest Test) NewPatientWithIndicators(AmpliDbHseIndicator hse, double ptaLeft, double ptaRight)
    {
        var (patient, session) = NewPatientWithSession("Indicated");
        // The dates are set after insert and saved by an update; they are what
        // LengthOfServiceMonths is worked out from.
        patient.DateOfJoin = new DateTime(2020, 1, 15);
        patient.DateOfLeft = new DateTime(2021, 7, 1);
        Service(service => service.Update(patient));
        // The Guid is chosen up front so the proxy's TestGuid can point at the test before either
        // is stored.
        var testGuid = Guid.NewGuid();
        var test = new AmpliDbTest
        {
            Guid = testGuid,
            SessionGuid = session.Guid,
            TimeOfTest = DateTime.Now,
            IndicatorsProxy = new AmpliDbIndicatorsProxy
            {
                TestGuid = testGuid,
                AmpliDbHseIndicator = hse,
                AmpliDbPtaIndicator = new AmpliDbPtaIndicator { PtaLeft = ptaLeft, PtaRight = ptaRight },
                AmpliDbPhlIndicator = new AmpliDbPhlIndicator { Phl = 42.5 },
                AmpliDbNihlIndicator = new AmpliDbNihlIndicator { LeftNihl = true },
                AmpliDbPulheemsIndicator = new AmpliDbPulheemsIndicator(),
                AmpliDbFireServiceIndicator = new AmpliDbFireServiceIndicator()
            }
        };
        Service(service => service.Insert(session, test));
        return (patient, test);
    }

    /// <summary>
    /// Each call gets its own scope and context, so nothing tracked carries over between steps. The
    /// action must finish all database work before returning, because the scope is disposed on
    /// return.
    /// </summary>
    private T Service<T>(Func<IDataService, T> action)
    {
        using var scope = fixture.NewScope();
        return action(scope.ServiceProvider.GetRequiredService<IDataService>());
    }

    private void Service(Action<IDataService> action)
    {
        using var scope = fixture.NewScope();
        action(scope.ServiceProvider.GetRequiredService<IDataService>());
    }

    private async Task<T> ServiceAsync<T>(Func<IDataService, Task<T>> action)
    {
        using var scope = fixture.NewScope();
        return await action(scope.ServiceProvider.GetRequiredService<IDataService>());
    }

    private async Task ServiceAsync(Func<IDataService, Task> action)
    {
        using var scope = fixture.NewScope();
        await action(scope.ServiceProvider.GetRequiredService<IDataService>());
    }

    /// <summary>
    /// This goes straight to the context, for raw SQL and for queries that bypass the service's
    /// filters.
    /// </summary>
    private T Db<T>(Func<AmpliDbContext, T> query)
    {
        using var scope = fixture.NewScope();
        return query(scope.ServiceProvider.GetRequiredService<AmpliDbContext>());
    }
}
