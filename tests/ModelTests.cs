/*
 * Checks that lease-signing request models read from JSON with their defaults and derived
 * properties, and that a notification request reaches a handler through MediatR. The nested
 * handler returns a fixed result, and the MediatR fact finds it by scanning the test assembly.
 */
using LeaseSign.Model;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Notification.Model;

namespace Tests;

public class ModelTests
{
    [Fact]
    public void L1_LeaseSignRequestReadFromJson()
    {
        var fixedTerm = JsonConvert.DeserializeObject<LeaseSignRequest>(
            """{"DateDebut":"2024-07-01T00:00:00","DateFin":"2025-06-30T00:00:00","ChkChauffageLocateur":true,"ChkServicesMois":false}""")!;
        Assert.False(fixedTerm.BailDureeIndeterminee);
        Assert.Equal(new DateTime(2025, 6, 30), fixedTerm.DateFin);
        Assert.Null(fixedTerm.DateDebutInd);
        Assert.False(fixedTerm.ChkChauffageLocataire);
        // Fields missing from the JSON keep model defaults: ChkTaxeEauLocataire and ChkLoyerMois
        // stay true and UserLanguage stays fr.
        Assert.True(fixedTerm.ChkTaxeEauLocataire);
        Assert.False(fixedTerm.ChkServicesMois);
        Assert.True(fixedTerm.ChkLoyerMois);
        Assert.Equal("fr", fixedTerm.UserLanguage);

        var indefinite = JsonConvert.DeserializeObject<LeaseSignRequest>(
            """{"DateDebut":"2024-07-01T00:00:00","DateDebutInd":"2024-08-01T00:00:00"}""")!;
        // A DateDebutInd value marks the lease as indefinite, and DateDebut then reads null while
        // DateDebutNotNull still yields the start date given in the JSON.
        Assert.True(indefinite.BailDureeIndeterminee);
        Assert.Null(indefinite.DateDebut);
        Assert.Equal(new DateTime(2024, 7, 1), indefinite.DateDebutNotNull);
        var json = JsonConvert.SerializeObject(indefinite);
        // Serialization omits ChkChauffageLocataire but writes DateDebut as an explicit null.
        Assert.DoesNotContain("ChkChauffageLocataire", json);
        Assert.Contains("\"DateDebut\":null", json);

        var row = JsonConvert.DeserializeObject<LeaseSignRequestListObject>(
            """{"LogementNo":"12","LogementRue":"rue Nord","LogementApp":"3","LogementMunicipalite":"Laval","Locataire1Nom":"A","Locataire2Nom":"B"}""")!;
        // The address combines number, street, #apartment and the municipality in parentheses, and
        // tenant names are joined with a comma and a space.
        Assert.Equal("12 rue Nord #3 (Laval)", row.Logement);
        Assert.Equal("A, B", row.Locataires);
        var status = JsonConvert.DeserializeObject<LeaseSignRequestStatusObject>(
            """{"PremierTerme":"2024-07-01T00:00:00","ChkChauffageLocateur":true,"ChkChauffageLocataire":true,"Locateur2Nom":" "}""")!;
        Assert.True(status.ChkChauffageLocataire && status.ChkChauffageLocateur);
        // A second landlord name of only whitespace counts as absent.
        Assert.False(status.Landlord2IsVisible);
        Assert.Null(JsonConvert.DeserializeObject<LeaseSignRequestStatusObject>("""{"PremierTerme":null}""")!.PremierTerme);
        Assert.Equal(5, JsonConvert.DeserializeObject<LeaseSignRequestValidationResult>("""{"Cost":5,"PdfFile":"x"}""")!.Cost);
    }

    public class CreateNotification : IRequestHandler<NotificationRequestHandle, NotificationRequestHandle.Response>
    {
        /// <summary>
        /// Returns id 42 with a route built from RouteTemplate plus /42, whatever the request
        /// holds.
        /// </summary>
        public Task<NotificationRequestHandle.Response> Handle(NotificationRequestHandle request, CancellationToken cancellationToken) =>
            Task.FromResult(new NotificationRequestHandle.Response(new NotificationRequestCreationResult(42, NotificationRequestHandle.RouteTemplate + "/42")));
    }

    [Fact]
    public async Task M1_NotificationRequestSentThroughMediatR()
    {
        var services = new ServiceCollection();
        // Scanning the assembly that contains the handler registers CreateNotification as the
        // handler for NotificationRequestHandle.
        services.AddMediatR(cfg => cfg.RegisterServicesFromAssemblyContaining<CreateNotification>());
        using var provider = services.BuildServiceProvider();
        var response = await provider.GetRequiredService<IMediator>().Send(new NotificationRequestHandle(new NotificationRequest()));
        // The expected route shows that RouteTemplate is /new/create.
        Assert.Equal(new NotificationRequestCreationResult(42, "/new/create/42"), response.response);
    }
}
