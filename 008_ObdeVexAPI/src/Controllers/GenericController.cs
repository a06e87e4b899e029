using Asp.Versioning;
using Bralera.DataProvider.Api;
using Bralera.DataProvider.Api.Requests.Generic;
using Bralera.DataProvider.Service;
using ObdeVex.API.Annotations;
using ObdeVex.API.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ObdeVex.API.Controllers
{
    /// <summary>
    /// Search, insert, update and delete of one model type through the data service. Closed over
    /// each model of version 1.0 by GenericTypeControllerProvider.
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [Route("api/v{version:apiVersion}/[controller]")]
    [Authorize]
    [ServiceFilter(typeof(ApiKeyAuthFilter))]
    [ServiceFilter(typeof(LocalhostAuthFilter))]
    [GenerateControllersAutomatically(ModelVersion = "1.0")]
    public class GenericController<T> : ControllerBase
    {
        /// <summary>
        /// Scoped in DependencyRegistration, so each request gets its own service instance.
        /// </summary>
        private readonly IDataService dataService;

        public GenericController(IDataService dataService)
        {
            this.dataService = dataService;
        }

        /// <summary>
        /// Search is a POST so that the criteria travel in the body. Unlike the writes, an
        /// ArgumentException here is not turned into a 400.
        /// </summary>
        [HttpPost("search")]
        public async Task<ActionResult<T[]>> Search([FromBody] SearchCriteria<T> searchCriteria)
        {
            return await dataService.GetAsync(searchCriteria);
        }

        /// <summary>
        /// The repositories reject a request without entities with an ArgumentException.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult<T[]>> Insert([FromBody] InsertRequest<T> insertRequest)
        {
            try
            {
                return await dataService.InsertAsync(insertRequest);
            }
            catch (ArgumentException exception)
            {
                // Only an ArgumentException becomes a 400 carrying its message. Any other
                // exception propagates.
                return BadRequest(exception.Message);
            }
        }

        [HttpPut]
        public async Task<IActionResult> Update([FromBody] UpdateRequest<T> updateRequest)
        {
            try
            {
                await dataService.UpdateAsync(updateRequest);
                // The updated entities are not sent back. Success is a 204 with no body.
                return NoContent();
            }
            catch (ArgumentException exception)
            {
                return BadRequest(exception.Message);
            }
        }

        /// <summary>
        /// DeleteRequest is not typed by the model, so T is given explicitly to DeleteAsync below.
        /// </summary>
        [HttpDelete]
        public async Task<IActionResult> Delete([FromBody] DeleteRequest deleteRequest)
        {
            try
            {
                await dataService.DeleteAsync<T>(deleteRequest);
                return NoContent();
            }
            catch (ArgumentException exception)
            {
                return BadRequest(exception.Message);
            }
        }
    }
}
