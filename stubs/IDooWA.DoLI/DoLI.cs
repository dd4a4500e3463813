// Stand-in for the DoLI Web-API client and its DTOs (IDooWA.DoLI.*, ZalbeTor.DoLI, Abp's PagedResultDto),
// which are not available here. Client posts each input as JSON to {BaseUrl}{controller}/{action}
// and reads the JSON answer into the type asked for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using IDooWA.DoLI.Addresses.Dto;
using IDooWA.DoLI.Recipients;
using IDooWA.DoLI.Recipients.Dto;
using IDooWA.DoLI.Sendings;
using IDooWA.DoLI.Sendings.Dto;
using Newtonsoft.Json;

namespace Abp.Application.Services.Dto
{
    public class PagedResultDto<T>
    {
        public int TotalCount { get; set; }
        public IReadOnlyList<T> Items { get; set; } = new List<T>();
    }
}

namespace IDooWA.DoLI.Common
{
    public enum Bitwise { Equals, Contains }
}

namespace IDooWA.DoLI.DocumentLayouts
{
    public enum DocumentVariableType { Text, Date, Numeric, Chorus }

    public enum DocumentValueType { String, Date, Double }
}

namespace IDooWA.DoLI.SendingsServices
{
    public enum SendingServiceCategory { Sending, Signing }
}

namespace IDooWA.DoLI.Dto
{
    public class FilterInputDto
    {
        public enum FilterOperator { Equals, Contains }

        public string Field { get; set; }
        public FilterOperator Operator { get; set; }
        public string Value { get; set; }
    }
}

namespace IDooWA.DoLI.Addresses.Dto
{
    public class AddressInputDto
    {
        public string Title { get; set; }
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string Line3 { get; set; }
        public string Line4 { get; set; }
        public string Line5 { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
    }
}

namespace ZalbeTor.DoLI.Addresses.Dto
{
    public class AddressInputDto : IDooWA.DoLI.Addresses.Dto.AddressInputDto
    {
    }
}

namespace IDooWA.DoLI.Recipients
{
    public enum RecipientType { InternalPerson, ExternalPerson }
}

namespace IDooWA.DoLI.Recipients.Dto
{
    public class RecipientInputDto
    {
        public string Civility { get; set; }
        public string PhoneNumber { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public RecipientType Type { get; set; }
        public string LanguageName { get; set; }
    }
}

namespace IDooWA.DoLI.Sendings
{
    public enum SendingType { PaySlip, Invoice, Contract }

    public enum SendingStatus { NotActivated, Activated }

    public enum DocumentType { Main, Attachment, Complementary }

    public enum EnvelopeStatus { Draft, WaitingSenderConfirmation, Sent }
}

namespace IDooWA.DoLI.Sendings.Dto
{
    public class SendingListDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class GetSendingsInput
    {
        public int MaxResultCount { get; set; }
        public int SkipCount { get; set; }
        public List<SendingType> Types { get; set; }
        public SendingStatus Status { get; set; }
        public IDooWA.DoLI.Common.Bitwise StatusBitwise { get; set; }
        public IDooWA.DoLI.Dto.FilterInputDto Filter { get; set; }
    }

    public class CreateSendingInput
    {
        public string Name { get; set; }
        public int SenderId { get; set; }
        public SendingType Type { get; set; }
        public DateTime RelatedDate { get; set; }
        public Guid? DocumentClassId { get; set; }
    }

    public class EnvelopeDocumentInputDto
    {
        public int DocumentId { get; set; }
        public int PageFrom { get; set; }
        public int PageTo { get; set; }
    }

    public class EnvelopeVariableInputDto
    {
        public int Id { get; set; }
        public IDooWA.DoLI.DocumentLayouts.DocumentVariableType Type { get; set; }
        public IDooWA.DoLI.DocumentLayouts.DocumentValueType ValueType { get; set; }
        public string StringValue { get; set; }
        public DateTime? DateValue { get; set; }
        public float? FloatValue { get; set; }
        public string InputFormat { get; set; }
    }

    public class EnvelopeInputDto
    {
        public RecipientInputDto Recipient { get; set; }
        public AddressInputDto Address { get; set; }
        public List<EnvelopeDocumentInputDto> Documents { get; set; }
        public List<EnvelopeVariableInputDto> Variables { get; set; }
    }

    public class AddEnvelopesInput
    {
        public List<EnvelopeInputDto> Envelopes { get; set; }
        public string SendingId { get; set; }
    }

    public class SaveSendingInput
    {
        public string Id { get; set; }
    }

    public class EnvelopesSearchCriteria
    {
        public List<string> SendingsIds { get; set; }
        public List<SendingType> SendingTypes { get; set; }
        public EnvelopeStatus EnvelopeStatus { get; set; }
        public long OperatorUser { get; set; }
        public string OperatorPermissionName { get; set; }
    }

    public class EnvelopeListDto
    {
        public int Id { get; set; }
    }

    public class ConfirmEnvelopeInput
    {
        public int Id { get; set; }
        public string DemoEmailAddress { get; set; }
    }
}

namespace IDooWA.DoLI.Senders.Dto
{
    public class GetSendersInput
    {
        public int MaxResultCount { get; set; }
        public int SkipCount { get; set; }
        public IDooWA.DoLI.Dto.FilterInputDto Filter { get; set; }
        public SendingType SendingType { get; set; }
    }

    public class SenderListDto
    {
        public int Id { get; set; }
    }

    public class GetSenderOperatorsInput
    {
        public int SenderId { get; set; }
        public string SearchKeywords { get; set; }
        public string OperatorPermissionName { get; set; }
    }

    public class OperatorListDto
    {
        public long UserId { get; set; }
    }

    public class GetSenderServicesInput
    {
        public string SearchKeywords { get; set; }
        public int SenderId { get; set; }
        public IDooWA.DoLI.SendingsServices.SendingServiceCategory Category { get; set; }
    }

    public class SenderServiceListDto
    {
        public int SendingsServiceId { get; set; }
    }
}

namespace IDooWA.DoLI.Signing.Dto
{
    public class CreateOrUpdateContractSendingInput
    {
        public string Name { get; set; }
        public DateTime RelatedDate { get; set; }
        public int SenderId { get; set; }
    }

    public class AddContractEnvelopeInput
    {
        public string SendingId { get; set; }
        public RecipientInputDto Recipient { get; set; }
        public AddressInputDto Address { get; set; }
        public List<EnvelopeDocumentInputDto> Documents { get; set; }
        public long ControllerId { get; set; }
        public long SignatoryId { get; set; }
        public string PersonalizedMessage { get; set; }
        public int SelectedSigningServiceId { get; set; }
        public string ContactEmailAddresses { get; set; }
        public bool LeaveEnvelopeInDraft { get; set; }
    }

    public class SaveContractSendingInput
    {
        public bool FindPlaceholders { get; set; }
        public string Id { get; set; }
    }

    public class ContractEnvelopesSearchCriteria : EnvelopesSearchCriteria
    {
    }

    public class ContractEnvelopeListDto
    {
        public int Id { get; set; }
    }

    public class ConfirmContractEnvelopeInput
    {
        public int Id { get; set; }
        public string DemoEmailAddress { get; set; }
    }
}

namespace IDooWA.DoLI.WebApiClient
{
    public class Response
    {
        public bool Success { get; set; } = true;
        public string Error { get; set; }
    }

    public class Response<T> : Response
    {
        public T Result { get; set; }
    }

    public class Client
    {
        private readonly HttpClient http = new HttpClient();

        public string BaseUrl { get; set; }

        public void Authenticate(string tenancyName, string userName, string password)
        {
            string token = PostAsync<string>("account", "authenticate", new { TenancyName = tenancyName, UserNameOrEmailAddress = userName, Password = password }).GetAwaiter().GetResult();
            Authenticate(token);
        }

        public void Authenticate(string token)
        {
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        public async Task PostAsync(string controller, string action, object input)
        {
            await PostAsync<Response>(controller, action, input).ConfigureAwait(false);
        }

        public Task<T> PostAsync<T>(string controller, string action, object input)
        {
            return send<T>(controller + "/" + action, new StringContent(JsonConvert.SerializeObject(input), Encoding.UTF8, "application/json"));
        }

        public Task<T> PostAsync<T>(string controller, string action, HttpContent content, List<KeyValuePair<string, string>> parameters)
        {
            string query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            return send<T>(controller + "/" + action + (query == "" ? "" : "?" + query), content);
        }

        private async Task<T> send<T>(string path, HttpContent content)
        {
            HttpResponseMessage response = await http.PostAsync(new Uri(new Uri(BaseUrl), path), content).ConfigureAwait(false);
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase + " : " + body);
            return JsonConvert.DeserializeObject<T>(body);
        }
    }
}
