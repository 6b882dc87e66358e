<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.UserCategoryData>" %>
<form class="popup wizard" id="importUserWizard" onsubmit="return false">
    <%= Html.AntiForgeryToken() %>
    <input type="hidden" name="src" value="next" />
    <input type="hidden" name="identityId" value="<%= Model.IdentityId %>" />
    <input type="hidden" name="step" value="<%= Model.StepNumber %>" />
    <input type="hidden" name="accountType" value="<%= Model.AccountType %>" />
    <h3>Account - step <%= Model.StepNumber %></h3>
    <fieldset <%= Model.StepNumber == 1 ? "" : "hidden" %>>
        <% if (Model.NewAceObject != null) { %>
        <label>Domain <select name="searchDomain"><% foreach (var d in Model.NewAceObject.SearchDomains) { %><option><%: d.DomainSearchName %></option><% } %></select></label>
        <label>Find <input name="searchText" /></label> <button type="button" onclick="proxySearchAccount(this.form)">Search</button>
        <div class="search-results"></div>
        <% } %>
        <label>Account name <input name="accountName" value="<%: Model.AccountName %>" data-encode /></label>
        <label>Account SID <input name="accountId" value="<%: Model.AccountId %>" /></label>
        <label>Authority <input name="accountAuthority" value="<%: Model.AccountAuthority %>" data-encode /></label>
        <label>Email <input name="emailAddress" value="<%: Model.EmailAddress %>" /></label>
        <label>Display name <input name="displayName" value="<%: Model.DisplayName %>" data-encode /></label>
    </fieldset>
    <fieldset <%= Model.StepNumber == 2 ? "" : "hidden" %>>
        <label>Category <select name="accountCategory">
            <% foreach (var c in new[] { Proxy.Common.Enums.UserCategoryEnum.USER_CATEGORY_SVR_ADMIN, Proxy.Common.Enums.UserCategoryEnum.USER_CATEGORY_ADMIN, Proxy.Common.Enums.UserCategoryEnum.USER_CATEGORY_TENANT_ADMIN,
                   Proxy.Common.Enums.UserCategoryEnum.USER_CATEGORY_ALL_GROUPS, Proxy.Common.Enums.UserCategoryEnum.USER_CATEGORY_IMPORTED, Proxy.Common.Enums.UserCategoryEnum.USER_CATEGORY_STANDARD }) { %>
            <option value="<%= (int)c %>" <%= Model.UserCategory == c ? "selected" : "" %>><%: c %></option>
            <% } %>
        </select></label>
    </fieldset>
    <fieldset <%= Model.StepNumber == 3 ? "" : "hidden" %>>
        Groups: <span class="group-names"><%: Model.GroupsList != null && Model.GroupsList.DisplayList.Count > 0 ? string.Join(", ", Model.GroupsList.DisplayList.Select(i => i.GroupName)) : "none" %></span>
        <input type="hidden" name="selectedGroups" value="<%: Model.GroupsList != null ? Model.GroupsList.GroupIdString : "" %>" />
        <input type="hidden" name="groupList" value="<%: Model.GroupIdString %>" />
    </fieldset>
    <fieldset <%= Model.StepNumber == 4 ? "" : "hidden" %>>
        <label>Host <input value="<%: Model.StationName %>" list="wizardHosts" oninput="importWizardHosts(this)" /></label><datalist id="wizardHosts"></datalist>
        <input type="hidden" name="hostId" value="<%: Model.WorkstationId %>" data-encode />
    </fieldset>
    <% if (Model.StepNumber == 5) { %><p>Save <%: Model.AccountName %> as <%: Model.UserCategoryDisplay %>.</p><% } %>
    <button type="button" class="<%: Model.Previous %>" <%= Model.Previous == "k-state-disabled" ? "disabled" : "" %>
        onclick="var f=this.form;f.src.value='previous';importWizardStep(f)">Previous</button>
    <button type="button" onclick="var f=this.form;f.src.value='next';importWizardStep(f)"><%: Model.NextButtonText %></button>
    <button type="button" onclick="var f=this.form;fetch('/Accounts/CancelImportWizardStep',{method:'POST',credentials:'same-origin',body:new URLSearchParams({__RequestVerificationToken:f.__RequestVerificationToken.value})});f.parentNode.remove()">Cancel</button>
    <script>
        window.importWizardStep = window.importWizardStep || function (f) {
            var saving = f.step.value === '5' && f.src.value === 'next';
            fetch('/Accounts/ProcessImportWizardStep', { method: 'POST', credentials: 'same-origin', body: window.proxyPopups.fields(f) })
                .then(function (r) { return r.json(); }).then(function (j) {
                    if (j.status !== 'ok') { alert(j.firstparam); return; }
                    if (saving) { f.remove(); location.reload(); return; }
                    return fetch('/Accounts/LoadImportWizardStep', { method: 'POST', credentials: 'same-origin', body: new URLSearchParams({ __RequestVerificationToken: f.__RequestVerificationToken.value }) })
                        .then(function (r) { return r.text(); }).then(function (h) { f.parentNode.innerHTML = h; });
                });
        };
        // The host step's station names come from the host search (SearchHostByName); a listed name sets hostId.
        window.importWizardHosts = function (input) {
            var f = input.form;
            fetch('/Hosts/SearchHostByName', { method: 'POST', credentials: 'same-origin', body: new URLSearchParams({ text: encodeURIComponent(input.value), managedOnly: 'true', __RequestVerificationToken: f.__RequestVerificationToken.value }) })
                .then(function (r) { return r.json(); }).then(function (items) {
                    var list = f.querySelector('datalist'), match = items.filter(function (i) { return i.Text === input.value; })[0];
                    list.innerHTML = '';
                    items.forEach(function (i) { list.appendChild(new Option(i.Text)); });
                    f.hostId.value = match ? match.Value : '';
                });
        };
        // The groups step's picker (UserCategoryGroup, on the step's GroupsList) tells the checked groups.
        window.importWizardGroups = window.importWizardGroups || document.addEventListener('groupsselected', function (e) {
            var f = document.getElementById('importUserWizard');
            f.selectedGroups.value = e.detail;
            f.querySelector('.group-names').textContent = Array.prototype.map.call(e.target.querySelectorAll('ul input:checked'), function (i) { return i.parentNode.textContent.trim(); }).join(', ') || 'none';
        }) || true;
    </script>
</form>
<% if (Model.StepNumber == 3 && Model.GroupsList != null) Html.RenderPartial("~/Views/Controls/Popups/UserCategoryGroup.ascx", Model.GroupsList); %>
