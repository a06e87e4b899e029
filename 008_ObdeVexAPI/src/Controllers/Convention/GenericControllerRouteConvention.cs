using Microsoft.AspNetCore.Mvc.ApplicationModels;

namespace ObdeVex.API.Controllers.Convention
{
    /// <summary>
    /// Names a generated controller after its model type, so its [controller] route token becomes
    /// the model's name.
    /// </summary>
    public class GenericControllerRouteConvention : IControllerModelConvention
    {
        public void Apply(ControllerModel controller)
        {
            if (controller.ControllerType.IsGenericType)
            {
                controller.ControllerName = controller.ControllerType.GenericTypeArguments[0].Name;
            }
        }
    }
}
