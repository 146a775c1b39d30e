/*
 * Runs Ixremex.Application providers and stores through round trips: save, read back, save again
 * under the same Id, and delete, checking what each step returns. Most records get fresh GUIDs, so
 * tests that share the ApplicationData folder do not touch each other's entries. The licence test
 * builds its own RSA key and files, and expects missing, unreadable and wrongly signed licences to
 * be refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Ixremex.Application.LaunchLogger;
using Ixremex.Application.License;
using Ixremex.Application.License.Components;
using Ixremex.Application.License.IxremexLicenses.V1;
using Ixremex.Application.Providers;
using Ixremex.Application.Stores.Cameras;
using Ixremex.Application.Stores.Decisions;
using Ixremex.Application.Stores.MediaResources;
using Ixremex.Application.Stores.Scenes;
using Ixremex.Infrastructure.DAL.Entities;
using Xunit;

namespace Ixremex.Tests
{
    /// <summary>
    /// The jobs of Ixremex.Application, each through its own store in the shared ApplicationData folder.
    /// </summary>
    [Collection("ApplicationData")]
    public class ApplicationTests
    {
        [Fact]
        public void PresetsAreAddedEditedAndDeleted()
        {
            var id = Guid.NewGuid();
            PresetProvider.AddOrUpdate(new PresetEntity { Id = id, Name = "HD", FrameWidth = 1920, FrameHeight = 1080, Fps = 30 });
            // The second call reuses the Id, so it must replace the first record; Assert.Single
            // below fails if it was appended instead. The label is then built from the newer
            // values: "HD fast", 1280x720 and 60.
            PresetProvider.AddOrUpdate(new PresetEntity { Id = id, Name = "HD fast", FrameWidth = 1280, FrameHeight = 720, Fps = 60 });

            var preset = PresetProvider.GetById(id);
            Assert.Equal("HD fast (1280x720px) | (60 FPS)", preset.Label);
            Assert.Single(PresetProvider.GetAll(), p => p.Id == id);

            // After DeleteById, GetById is expected to return null rather than throw.
            PresetProvider.DeleteById(id);
            Assert.Null(PresetProvider.GetById(id));
        }

        [Fact]
        public void TeamKeepsItsLogoBytes()
        {
            // The logo ends in a zero byte. The stored copy must match byte for byte, length
            // included.
            var team = new TeamEntity { Id = Guid.NewGuid(), Name = "Home", Logo = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0 }, LogoExtension = ".png" };
            TeamProvider.AddOrUpdate(team);

            var stored = TeamProvider.GetById(team.Id);
            Assert.Equal(team.Logo, stored.Logo);
            Assert.Equal(".png", stored.LogoExtension);
        }

        [Fact]
        public void TranslationsAreStoredPerLanguage()
        {
            var id = Guid.NewGuid();
            TranslationsProvider.AddOrUpdate(new TranslationsEntity { Id = id, Name = "Polski", Language = "pl", ChallengeOutcomeSuccessful = "Udana" });
            // Saving again under the same Id must leave only the second text.
            TranslationsProvider.AddOrUpdate(new TranslationsEntity { Id = id, Name = "Polski", Language = "pl", ChallengeOutcomeSuccessful = "Zmiana decyzji" });

            Assert.Equal("Zmiana decyzji", TranslationsProvider.GetById(id).ChallengeOutcomeSuccessful);
        }

        [Fact]
        public void DecisionGroupKeepsItsDecisions()
        {
            var group = new DecisionGroup { Id = Guid.NewGuid(), Name = "Tennis" };
            var decision = new Decision { Id = Guid.NewGuid(), CallUnderReview = "Ball in" };
            DecisionStore.AddOrUpdateDecisionGroup(group);
            DecisionStore.AddOrUpdateDecisionInGroup(group.Id, decision);
            // The decision is changed and saved again under the same Id. Assert.Single then
            // expects one entry, not two, holding the new text.
            decision.CallUnderReview = "Ball out";
            DecisionStore.AddOrUpdateDecisionInGroup(group.Id, decision);

            Assert.Equal("Ball out", Assert.Single(DecisionStore.GetDecisionGroupById(group.Id).Decisions).CallUnderReview);

            // Deleting the only decision must leave the group with an empty list, not null.
            // Deleting the group itself makes the lookup return null.
            DecisionStore.DeleteDecisionInGroup(group.Id, decision.Id);
            Assert.Empty(DecisionStore.GetDecisionGroupById(group.Id).Decisions);
            DecisionStore.DeleteDecisionGroupById(group.Id);
            Assert.Null(DecisionStore.GetDecisionGroupById(group.Id));
        }

        [Fact]
        public void SceneIsStoredWithItsMedia()
        {
            // Scene.Empty supplies the defaults, including LogosVisible being true, which the
            // stored copy must keep. Only the Id and background are set here.
            var scene = Scene.Empty;
            scene.Id = Guid.NewGuid();
            scene.Placeholder.Background = new MediaResource { Id = Guid.NewGuid(), Name = "Court", Extension = ".png" };
            SceneStore.AddOrUpdateScene(scene);

            var stored = SceneStore.GetSceneById(scene.Id);
            Assert.Equal("Court", stored.Placeholder.Background.Name);
            Assert.True(stored.Stream.LogosVisible);

            SceneStore.DeleteSceneById(scene.Id);
            Assert.Null(SceneStore.GetSceneById(scene.Id));
        }

        [Fact]
        public void MediaResourceIsCopiedIntoTheStore()
        {
            // The source is a temporary file holding three known bytes.
            var source = Path.GetTempFileName();
            File.WriteAllBytes(source, new byte[] { 1, 2, 3 });
            var resource = new MediaResource { Id = Guid.NewGuid(), Name = "Logo", Type = MediaResourceType.Image, Path = source, Extension = ".png" };

            Assert.True(MediaResourceStore.AddOrUpdateMediaResource(resource).success);

            var stored = MediaResourceStore.GetMediaResourceById(resource.Id);
            // The stored Path must differ from the source yet hold the same bytes, which shows
            // that the store keeps its own copy of the file.
            Assert.NotEqual(source, stored.Path);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(stored.Path));
        }

        [Fact]
        public void ChallengeCamerasAreOnlyThoseInUse()
        {
            var known = "SN" + Guid.NewGuid().ToString("N");
            var unused = "SN" + Guid.NewGuid().ToString("N");

            // Reading a serial the store has never seen creates a default camera named "Camera
            // <serial>", and that camera counts as a challenge camera. The second camera is stored
            // with UseInChallenge false and must be left out of the list.
            var created = IxremexCameraStore.GetBySerialNumber(known);
            Assert.Equal($"Camera {known}", created.UserDefinedName);
            var camera = IxremexAssignedCamera.CreateDefault(unused);
            camera.UseInChallenge = false;
            IxremexCameraStore.AddOrUpdate(unused, camera);

            var challengeCameras = IxremexCameraStore.GetAllChallengeCameras().Select(c => c.SerialNumber).ToList();
            Assert.Contains(known, challengeCameras);
            Assert.DoesNotContain(unused, challengeCameras);
            Assert.False(IxremexCameraStore.GetBySerialNumber(unused).UseInChallenge);
        }

        [Fact]
        public void LaunchIsLogged()
        {
            // UTC ticks taken before and after the call bound the logged launch time.
            var before = DateTime.UtcNow.Ticks;
            LaunchLogger.LogCurrentLaunch();

            Assert.Contains(LaunchLogger.GetAppLaunchTimestamps(), t => t >= before && t <= DateTime.UtcNow.Ticks);
        }

        [Fact]
        public void LicensesThatCannotBeTrustedAreRefused()
        {
            // A fresh 2048-bit key is made. ExportCspBlob(false) exports only its public part, and
            // that is all LoadNewLicense receives.
            using var rsa = new RSACryptoServiceProvider(2048);
            var publicKey = rsa.ExportCspBlob(false);
            // The missing path is never created, and the unreadable file holds plain text rather
            // than a licence.
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            var unreadable = Path.GetTempFileName();
            File.WriteAllText(unreadable, "not a licence");
            var forged = Path.GetTempFileName();
            // The payload's two tick values lie one day before and 30 days after the current time.
            var payload = new Payload<IxremexLicenseData>(Guid.NewGuid(), "1", "Challenge", "Issuer", "", "Club", DateTime.UtcNow.AddDays(-1).Ticks,
                DateTime.UtcNow.AddDays(30).Ticks, new HardwareBinding(false, "", ""), Array.Empty<AllowedCountry>(), new IxremexLicenseData(4));
            // The signature covers bytes other than the payload, so loading this file is expected
            // to give ViolationDetected and no licence.
            var signatureOfOtherBytes = Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes("other"), CryptoConfig.MapNameToOID("SHA256")));
            File.WriteAllBytes(forged, new IxremexLicense(payload, signatureOfOtherBytes).AsBytes());

            Assert.Equal(LicenseManager.LicenseStatus.NotFound, LicenseManager.LoadNewLicense(missing, publicKey).Status);
            Assert.Equal(LicenseManager.LicenseStatus.Invalid, LicenseManager.LoadNewLicense(unreadable, publicKey).Status);
            var (status, license) = LicenseManager.LoadNewLicense(forged, publicKey);
            Assert.Equal(LicenseManager.LicenseStatus.ViolationDetected, status);
            Assert.Null(license);
            // The test expects none of the three refused files to have become the current licence,
            // so LoadLicense reports NotFound.
            Assert.Equal(LicenseManager.LicenseStatus.NotFound, LicenseManager.LoadLicense(publicKey).Status);
        }
    }
}
