/*
 * Adds controllers at startup by pairing model types with generic controller templates. Each
 * exported type in the annotation's assembly whose annotation asks for a controller is checked
 * against every generic type in this assembly marked for automatic generation. A closed controller
 * type is added for each template whose markers list the model's version.
 */
using Bralera.DataProvider.AmpliDb.Shared.Helpers.DataAnnotation;
using ObdeVex.API.Annotations;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using System.Reflection;

namespace ObdeVex.API.Provider
{
    public class GenericTypeControllerProvider : IApplicationFeatureProvider<ControllerFeature>
    {
        public void PopulateFeature(IEnumerable<ApplicationPart> parts, ControllerFeature feature)
        {
            var modelsWithAnnotation = typeof(ObdevexModelAnnotation)
                .Assembly
                .GetExportedTypes()
                .Where(type => type.GetCustomAttributes<ObdevexModelAnnotation>().Any(modelAnnotation => modelAnnotation.GenerateController));

            var generatorsWithAnnotations = Assembly.GetExecutingAssembly().GetTypes()
                .Where(type => type.IsGenericType && type.GetCustomAttributes<GenerateControllersAutomatically>().Any());

            foreach (var model in modelsWithAnnotation)
            {
                var modelVersion = model.GetCustomAttribute<ObdevexModelAnnotation>()?.Version;

                foreach (var generator in generatorsWithAnnotations)
                {
                    var exists = generator.GetCustomAttributes<GenerateControllersAutomatically>()
                        .Select(attribute => attribute.ModelVersion)
                        .Any(version => version == modelVersion);

                    if (exists)
                    {
                        // MakeGenericType needs the template to take one type parameter that the
                        // model satisfies, or it throws. Example: a model at version 2 and a
                        // template marked for versions 1 and 2 yield Template<Model>.
                        feature.Controllers.Add(generator.MakeGenericType(model).GetTypeInfo());
                    }
                }
            }
        }
    }
}
