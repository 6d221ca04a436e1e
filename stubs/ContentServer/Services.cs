// Stand-in for the app's content server (the Wapiti web services, HTTP + XML): the services, their stored accounts, catalogue, messages and support requests, the licences it lists, and activations (always refused).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ContentServerStandIn
{
    public partial class ContentServer
    {
        /// <summary>Namespace of every result document except application_info's (the app binds x: to the root namespace).</summary>
        private static readonly XNamespace Ns = "urn:jalvanor:content-server";

        private class User
        {
            public string Key, Email, Password, FirstName, LastName, Locale, AccessToken, Stamp;
            public string LibraryUsername, External, Nickname, Subscription, Serial;
            public DateTime Seeded;
            public int PictureCredits, AviCredits;
            public bool Verified;
            public readonly List<Note> Notes = new List<Note>();
        }

        private class Note
        {
            public string Key, Title, Message, LinkUrl;
            public DateTime Published;
            public DateTime? Read;
        }

        private readonly List<User> users = new List<User>();
        private readonly Dictionary<string, User> libraryTokens = new Dictionary<string, User>();
        private readonly List<XElement> groups = new List<XElement>();
        private readonly List<XElement> products = new List<XElement>();
        private readonly List<XElement> subscriptions = new List<XElement>();
        private readonly List<XElement> supportRequests = new List<XElement>();
        private readonly Dictionary<string, string> installations = new Dictionary<string, string>();
        private readonly List<string> mailsSent = new List<string>();

        private void LoadData()
        {
            var catalog = XDocument.Load(Path.Combine(dataFolder, "products.xml")).Root;
            groups.AddRange(catalog.Elements("group"));
            products.AddRange(catalog.Elements("product"));
            subscriptions.AddRange(catalog.Elements("subscription"));
            foreach (var u in XDocument.Load(Path.Combine(dataFolder, "users.xml")).Root.Elements())
            {
                AddUser(new User
                {
                    Email = (string)u.Attribute("email"), Password = (string)u.Attribute("password"),
                    FirstName = (string)u.Attribute("firstname") ?? (string)u.Attribute("nickname"), LastName = (string)u.Attribute("lastname"),
                    Locale = (string)u.Attribute("locale"), LibraryUsername = (string)u.Attribute("username"),
                    External = (string)u.Attribute("external"), Nickname = (string)u.Attribute("nickname"),
                    PictureCredits = (int?)u.Attribute("picture-credits") ?? 0, AviCredits = (int?)u.Attribute("avi-credits") ?? 0,
                    Verified = (bool?)u.Attribute("verified") ?? true,
                    Subscription = (string)u.Attribute("subscription"), Serial = (string)u.Attribute("serial"), Seeded = DateTime.UtcNow.Date,
                });
            }
        }

        private XElement Invoke(string service, Dictionary<string, string> form)
        {
            switch (service)
            {
                case "application_info": return ApplicationInfo();
                case "register_user": return RegisterUser(form);
                case "find_user": return FindUser(form);
                case "forgot_password":
                case "resend_validation_mail": return SendMail(service, form);
                case "find_selmerex_user": return FindLibraryUser(form);
                case "generate_selmerex_token": return GenerateLibraryToken(form);
                case "list_products": return ListProducts(form);
                case "list_licenses": return ListLicenses(form);
                case "list_activations": return X("list-activations-result", X("activation-list"), X("license-list"), X("product-list"), X("token-list"), X("user-list"));
                case "activate_license": return ActivateLicense(form);
                case "generate_qr_linked_token":
                    Require(form, "organisation-id"); Require(form, "product-key");
                    throw new ServiceFault("TOKEN_EVROVO_QR_UNKNOWN", $"QR code '{Require(form, "qr-code")}' is linked to no licence.");
                case "generate_in_app_purchase_token":
                    Require(form, "transaction-id"); Require(form, "product-key");
                    throw new ServiceFault(Require(form, "store-id").IndexOf("apple", StringComparison.OrdinalIgnoreCase) >= 0 ? "APPLE_PURCHASE_FAILED" : "GOOGLE_PURCHASE_FAILED",
                        "This licence server issues no purchase tokens.");
                case "register_notification_installation":
                    var installationKey = form.TryGetValue("installation-key", out var key) ? key : Guid.NewGuid().ToString();
                    installations[installationKey] = Require(form, "push-token");
                    return X("register-notification-installation-result", X("installation", X("installation-key", installationKey), X("push-token", installations[installationKey])));
                case "support_request": return SupportRequest(form);
                case "list_notifications": return ListNotifications(form);
                case "mark_notification_read": return MarkNotificationRead(form);
                default: throw Malformed($"Unknown service '{service}'.");
            }
        }

        private XElement ApplicationInfo()
        {
            var list = new XElement("info-property-list");
            void Add(string name, string value) => list.Add(new XElement("info-property", new XAttribute("name", name), value));
            Add("wapiti_host", "127.0.0.1:" + Port);
            Add("wapiti_protocol", "http");
            Add("wapiti_online", "true");
            Add("wapiti_datetime", Now());
            if (File.Exists(Path.Combine(dataFolder, "files", "libraries.txt"))) Add("library_list", BaseUrl + "files/libraries.txt");
            if (File.Exists(Path.Combine(dataFolder, "files", "school-libraries.txt"))) Add("school_library_list", BaseUrl + "files/school-libraries.txt");
            if (File.Exists(Path.Combine(dataFolder, "files", "locales.txt"))) Add("locale_list", BaseUrl + "files/locales.txt");
            // The terms document: its version is the root's version attribute, its text is fetched from legal_text.
            var terms = Path.Combine(dataFolder, "files", "terms.xml");
            if (File.Exists(terms))
            {
                Add("legal_version", (string)XDocument.Load(terms).Root.Attribute("version"));
                Add("legal_text", BaseUrl + "files/terms.xml");
            }
            return new XElement("application-info", list);
        }

        // ------------- accounts -------------

        private User AddUser(User user)
        {
            user.Key = Guid.NewGuid().ToString();
            user.AccessToken = Guid.NewGuid().ToString("N");
            user.Stamp = Now();
            users.Add(user);
            AddNote(user, "Welkom, " + (user.FirstName ?? user.Nickname) + "!", "Je account is klaar. Veel leesplezier!");
            var newest = products.LastOrDefault(p => SameLocale((string)p.Attribute("locale"), user.Locale));
            if (newest != null)
                AddNote(user, "Nieuw: " + (string)newest.Attribute("title"), (string)newest.Attribute("summary"), (string)newest.Attribute("purchase_link"));
            return user;
        }

        private static void AddNote(User user, string title, string message, string linkUrl = null)
        {
            user.Notes.Add(new Note { Key = $"{user.Key}-note-{user.Notes.Count + 1}", Title = title, Message = message, LinkUrl = linkUrl, Published = DateTime.UtcNow });
        }

        private User FindByEmail(string email)
        {
            return users.FirstOrDefault(u => u.Email != null && string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private XElement RegisterUser(Dictionary<string, string> form)
        {
            string firstName = Require(form, "firstname"), lastName = Require(form, "lastname"), email = Require(form, "email"),
                locale = CheckLocale(Require(form, "locale")), password = Require(form, "password");
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+$"))
                throw Malformed($"'{email}' is not an e-mail address.");
            if (FindByEmail(email) != null)
                throw new ServiceFault("USER_DUPLICATE_EMAIL", $"A user with e-mail '{email}' exists already.");
            if (password.Length < 6)
                throw new ServiceFault("PASSWORD_NOT_COMPLIANT", "A password needs at least 6 characters.");
            // The stand-in sends no mail, so a new account counts as validated at once.
            var user = AddUser(new User { Email = email, Password = password, FirstName = firstName, LastName = lastName, Locale = locale, Verified = true });
            return X("register-user-result", UserXml(user, false));
        }

        private XElement FindUser(Dictionary<string, string> form)
        {
            User user;
            if (form.ContainsKey("access-token"))
            {
                var token = Require(form, "access-token");
                user = users.FirstOrDefault(u => u.Email != null && u.AccessToken == token)
                       ?? throw new ServiceFault("USER_NOT_AUTHENTICATED", "Unknown access token.");
            }
            else
            {
                var email = Require(form, "email");
                var password = Require(form, "password");
                user = FindByEmail(email) ?? throw new ServiceFault("USER_NOT_FOUND", $"No user with e-mail '{email}'.");
                if (user.Password != password)
                    throw new ServiceFault("USER_NOT_AUTHENTICATED", "Wrong password.");
                if (!user.Verified)
                    throw new ServiceFault("USER_NOT_VERIFIED", $"E-mail '{user.Email}' is not validated yet.");
            }
            user.Stamp = Now();
            return X("find-user-result", UserXml(user, true));
        }

        private XElement SendMail(string service, Dictionary<string, string> form)
        {
            var email = Require(form, "email");
            var user = FindByEmail(email) ?? throw new ServiceFault("USER_NOT_FOUND", $"No user with e-mail '{email}'.");
            mailsSent.Add(service + " " + user.Email);
            return X(service.Replace('_', '-') + "-result", X("email", user.Email), X("sent", "true"), X("sent-at", Now()));
        }

        /// <summary>Called by the library login page: a new library token for the user, or evrovo://invalid.</summary>
        private string LibraryLogin(string username, string password)
        {
            var user = users.FirstOrDefault(u => u.LibraryUsername == username && u.Password == password);
            if (user == null) return "evrovo://invalid";
            var token = Guid.NewGuid().ToString("N");
            libraryTokens[token] = user;
            return "evrovo://access/" + token;
        }

        private XElement FindLibraryUser(Dictionary<string, string> form)
        {
            if (!libraryTokens.TryGetValue(Require(form, "selmerex-token"), out var user))
                throw new ServiceFault("SELMEREX_USER_NOT_AUTHENTICATED", "Unknown library token.");
            user.Stamp = Now();
            return X("find-selmerex-user-result", UserXml(user, true));
        }

        private XElement GenerateLibraryToken(Dictionary<string, string> form)
        {
            var external = Require(form, "external-key");
            var bookType = Require(form, "book-type").ToLowerInvariant();
            form.TryGetValue("period", out var period);
            var user = users.FirstOrDefault(u => u.External == external)
                       ?? throw new ServiceFault("SELMEREX_USER_NOT_FOUND", $"No library member '{external}'.");
            var credits = bookType == "picture" ? user.PictureCredits : bookType == "avi" ? user.AviCredits
                : throw Malformed($"Unknown book type '{bookType}'.");
            if (credits <= 0)
                throw new ServiceFault("SELMEREX_NO_SUBSCRIPTION", $"No {bookType} subscription for '{external}'.");
            var code = $"{external}-{bookType}" + (period != null ? "-" + period : "");
            var today = DateTime.UtcNow.Date;
            XElement Constraint(string name, object value) => X("constraints-property", new XAttribute("name", name), value);
            return X("generate-selmerex-token-result", X("token", new XAttribute("id", "token-" + code),
                X("key", user.Key + "-" + bookType), X("type", "selmerex2"), X("code", code),
                X("license-group-ref-list", X("license-group-ref", new XAttribute("ref", "license-group-" + bookType))),
                X("meta", Meta("organisation_type", "library"), Meta("organisation_id", external),
                    Meta("memberships", $"{external}:{credits}"), period != null ? Meta("period", period) : null),
                X("constraints", Constraint("valid_from", Date(today)), Constraint("valid_until", Date(today.AddYears(1))),
                    Constraint("license_valid_until", Date(today.AddYears(1))), Constraint("max_activations", credits),
                    Constraint("remaining_activations", credits))));
        }

        private static XElement UserXml(User user, bool loggedIn)
        {
            var account = user.External == null
                ? X("account", X("key", user.Key + "-proprietary"), X("type", "proprietary"), X("username", user.Email), X("enabled", "true"),
                    X("authenticated", X("stamp", user.Stamp)),
                    X("contact-list", X("contact", X("type", "email"), X("value", user.Email), X("verified", user.Verified ? "true" : "false"))),
                    X("data-list", Data("firstname", user.FirstName), Data("lastname", user.LastName), Data("locale", user.Locale)))
                : X("account", X("key", user.Key + "-selmerex"), X("type", "selmerex"), X("external", user.External),
                    X("username", user.LibraryUsername), X("enabled", "true"), X("authenticated", X("stamp", user.Stamp)),
                    X("data-list", Data("nickname", user.Nickname), Data("locale", user.Locale)));
            return X("user", X("key", user.Key), X("enabled", "true"),
                X("authenticated", X("state", loggedIn ? "authenticated" : "registered"), loggedIn ? X("access", user.AccessToken) : null, X("stamp", user.Stamp)),
                X("account-list", account),
                X("data-list", Data("firstname", user.FirstName), Data("lastname", user.LastName), Data("locale", user.Locale)));
        }

        // ------------- catalogue -------------

        /// <summary>The group and its subgroups down to 'depth' levels; the products of the whole subtree, filtered.</summary>
        private XElement ListProducts(Dictionary<string, string> form)
        {
            var groupKey = form.TryGetValue("product-group-key", out var g) ? g : "top";
            var depth = 1;
            if (form.TryGetValue("depth", out var d) && (!int.TryParse(d, out depth) || depth < 1))
                throw Malformed($"Bad depth '{d}'.");
            var locale = form.TryGetValue("locale", out var l) ? CheckLocale(l) : null;
            form.TryGetValue("product-key", out var productKey);
            form.TryGetValue("keywords", out var keyword);
            var root = groups.FirstOrDefault(x => (string)x.Attribute("key") == groupKey) ?? throw Malformed($"Unknown product group '{groupKey}'.");

            var selected = products.Where(p => GroupsOf(p).Any(k => IsUnder(k, groupKey))
                && (locale == null || SameLocale((string)p.Attribute("locale"), locale))
                && (productKey == null || (string)p.Attribute("key") == productKey)
                && (keyword == null || ((string)p.Attribute("keywords") ?? "").Split('|').Contains(keyword, StringComparer.OrdinalIgnoreCase))).ToList();

            var groupList = X("product-group-list");
            void Walk(XElement group, int level)
            {
                var key = (string)group.Attribute("key");
                var children = groups.Where(x => (string)x.Attribute("parent") == key).ToList();
                groupList.Add(X("product-group", new XAttribute("id", "group-" + key), new XAttribute("absolute-depth", Depth(key)),
                    new XAttribute("relative-depth", level), new XAttribute("group-count", children.Count),
                    new XAttribute("product-count", selected.Count(p => GroupsOf(p).Any(k => IsUnder(k, key)))), X("key", key),
                    X("meta", Meta("title", (string)group.Attribute("title")), Meta("type", (string)group.Attribute("type")),
                        Meta("color", (string)group.Attribute("color")), Meta("index", groups.IndexOf(group).ToString()),
                        CoverMeta("group-" + key).Where(m => (string)m.Attribute("name") == "cover").Select(m => Meta("image", m.Value)))));
                if (level + 1 < depth) children.ForEach(child => Walk(child, level + 1));
            }
            Walk(root, 0);

            return X("list-products-result", groupList, X("product-list", selected.Select(ProductXml)));
        }

        /// <summary>A product as the lists give it; the code printed in the book and its organisation are not shown.</summary>
        private XElement ProductXml(XElement p)
        {
            string[] fixedFields = { "key", "update-key", "abstract-key", "version", "groups", "qr", "qr-organisation-type", "qr-organisation-id", "months" };
            return X("product", new XAttribute("id", "product-" + (string)p.Attribute("key")),
                X("key", (string)p.Attribute("key")), X("update-key", (string)p.Attribute("update-key")),
                X("abstract-key", (string)p.Attribute("abstract-key")), X("version", (string)p.Attribute("version")),
                X("product-group-ref-list", GroupsOf(p).Select(k => X("product-group-ref", new XAttribute("ref", "group-" + k)))),
                X("meta", p.Attributes().Where(a => !fixedFields.Contains(a.Name.LocalName)).Select(a => Meta(a.Name.LocalName, a.Value)),
                    CoverMeta((string)p.Attribute("key")),
                    Meta("index", (products.IndexOf(p) + 1).ToString()), Meta("file_size", ProductZip(p).Length.ToString())));
        }

        /// <summary>The product's images in files/covers/ (a group's image: group-{key}.png): {key}.png (cover and catalog cover), {key}-scan.png, {key}-background.png; absent files give no property.</summary>
        private IEnumerable<XElement> CoverMeta(string key)
        {
            string Url(string file) => File.Exists(Path.Combine(dataFolder, "files", "covers", file)) ? BaseUrl + "files/covers/" + file : null;
            var covers = new[] { ("cover", Url(key + ".png")), ("cover_catalog", Url(key + ".png")), ("cover_scan", Url(key + "-scan.png")), ("backflip_background", Url(key + "-background.png")) };
            return covers.Where(c => c.Item2 != null).Select(c => Meta(c.Item1, c.Item2));
        }

        private static IEnumerable<string> GroupsOf(XElement product)
        {
            return ((string)product.Attribute("groups") ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private bool IsUnder(string groupKey, string ancestorKey)
        {
            for (var key = groupKey; key != null; key = (string)groups.FirstOrDefault(x => (string)x.Attribute("key") == key)?.Attribute("parent"))
                if (key == ancestorKey) return true;
            return false;
        }

        private int Depth(string groupKey)
        {
            var parent = (string)groups.FirstOrDefault(x => (string)x.Attribute("key") == groupKey)?.Attribute("parent");
            return parent == null ? 0 : Depth(parent) + 1;
        }

        private byte[] DownloadProduct(Dictionary<string, string> form)
        {
            var key = Require(form, "product-key");
            var product = products.FirstOrDefault(p => (string)p.Attribute("key") == key) ?? throw Malformed($"Unknown product '{key}'.");
            return ProductZip(product);
        }

        /// <summary>
        /// The product download: one entry per bundle file. Each folder under data/products/{key}/ is a
        /// bundle (a zip of its files); the "metadata" bundle also holds the generated index.xml.
        /// </summary>
        private byte[] ProductZip(XElement product)
        {
            var folder = Path.Combine(dataFolder, "products", (string)product.Attribute("key"));
            var bundles = Directory.Exists(folder) ? Directory.GetDirectories(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToList() : new List<string>();
            var corners = bundles.Where(n => n != "metadata").ToList();
            var metadata = FilesOf(Path.Combine(folder, "metadata"));
            metadata.Insert(0, new KeyValuePair<string, byte[]>("index.xml", new UTF8Encoding(false).GetBytes(BundleIndex(product, corners, folder).ToString())));
            // The pictures that the index names: the colouring plates' thumbnails and the video's, under their corner's name.
            metadata.AddRange(CornerPictures(folder).Select(p => new KeyValuePair<string, byte[]>(p, File.ReadAllBytes(Path.Combine(folder, p)))));
            var entries = new List<KeyValuePair<string, byte[]>> { new KeyValuePair<string, byte[]>("metadata", Zip(metadata)) };
            entries.AddRange(corners.Select(n => new KeyValuePair<string, byte[]>(n, Zip(FilesOf(Path.Combine(folder, n))))));
            if (Directory.Exists(folder))
                entries.AddRange(Directory.GetFiles(folder).Select(p => new KeyValuePair<string, byte[]>(Path.GetFileName(p), File.ReadAllBytes(p))));
            return Zip(entries);
        }

        /// <summary>The bundle descriptor that Bundle.Load reads (meta and content, no namespace).</summary>
        private XElement BundleIndex(XElement product, List<string> corners, string folder)
        {
            XElement Field(string name, string attribute) => new XElement(name, (string)product.Attribute(attribute));
            IEnumerable<XElement> List(string name, string attribute) =>
                ((string)product.Attribute(attribute) ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(v => new XElement(name, v));
            return new XElement("bundle",
                new XElement("meta", new XElement("index", products.IndexOf(product) + 1), Field("key", "key"), Field("update-key", "update-key"), Field("abstract-key", "abstract-key"),
                    Field("version", "version"), Field("locale", "locale"), Field("title", "title"), Field("summary", "summary"),
                    Field("age", "age"), Field("publisher", "publisher"), Field("book-type", "book_type"),
                    new XElement("author-list", List("author", "author")), new XElement("illustrator-list", List("illustrator", "illustrator")),
                    new XElement("keyword-list", List("keyword", "keywords")), new XElement("language-list", List("language", "languages"))),
                new XElement("content", new XElement("corner-list", corners.Select(c => new XElement("corner", new XAttribute("type", c), new XElement("source", c),
                        c == "video" ? new XElement("thumbnail", VideoThumbnail(folder)) : null))),
                    // What the catalogue reads without opening a corner, from the corners' own index files.
                    new XElement("game-list", CornerIndex(folder, "game").Descendants("game").Select(g => new XElement("game", g.Attribute("type"), g.Attribute("difficulty")))),
                    new XElement("colorplate-list", CornerIndex(folder, "draw").Descendants("colorplate")
                        .Select(p => new XElement("colorplate", p.Attribute("id"), "draw/" + (string)p.Element("thumbnail"))))));
        }

        private static XElement CornerIndex(string folder, string corner)
        {
            var index = Path.Combine(folder, corner, "index.xml");
            return File.Exists(index) ? XElement.Load(index) : new XElement("none");
        }

        /// <summary>The video's thumbnail is the picture shown over it before it plays (its overlay).</summary>
        private static string VideoThumbnail(string folder)
        {
            var overlay = (string)CornerIndex(folder, "video").Element("video-overlay");
            return overlay != null ? "video/" + overlay : null;
        }

        private static IEnumerable<string> CornerPictures(string folder)
        {
            var pictures = CornerIndex(folder, "draw").Descendants("colorplate").Select(p => "draw/" + (string)p.Element("thumbnail")).ToList();
            if (VideoThumbnail(folder) != null) pictures.Add(VideoThumbnail(folder));
            return pictures.Where(p => File.Exists(Path.Combine(folder, p)));
        }

        // ------------- licences: listed, their activations always refused -------------

        /// <summary>
        /// A QR code printed in a book (a product's qr attribute) is listed: the product, a borrow licence for it
        /// and the code's token, valid from today for a year, from the organisation that hands the book out. Without a
        /// token, a user's licences: the subscription bought in the shop, if any. Anything else lists nothing.
        /// Listing is not activating: activate_license refuses the licence.
        /// </summary>
        private XElement ListLicenses(Dictionary<string, string> form)
        {
            form.TryGetValue("token-type", out var tokenType);
            form.TryGetValue("token-code", out var code);
            form.TryGetValue("user-key", out var userKey);
            var subscriber = tokenType == null ? users.FirstOrDefault(u => u.Key == userKey && u.Subscription != null) : null;
            if (subscriber != null)
                return SubscriptionLicenses(subscriber);
            var product = tokenType == "qr" && !string.IsNullOrEmpty(code) ? products.FirstOrDefault(p => (string)p.Attribute("qr") == code) : null;
            if (product == null)
                return X("list-licenses-result", X("license-list"), X("product-list"), X("token-list"));

            // From midnight UTC today for a year, in UTC, so that any time zone reads them right.
            string from = Time(DateTime.UtcNow.Date), until = Time(DateTime.UtcNow.Date.AddYears(1));
            var key = (string)product.Attribute("key");
            var group = "license-group-qr-" + code;
            XElement Constraint(string name, string value) => X("constraints-property", new XAttribute("name", name), value);
            XElement[] Organisation() => new[] { Meta("organisation_type", (string)product.Attribute("qr-organisation-type")),
                Meta("organisation_id", (string)product.Attribute("qr-organisation-id")) };
            var license = X("license", new XAttribute("id", "license-qr-" + code), X("key", "qr-" + code + "-" + key), X("revision", 1),
                X("product-ref-list", X("product-ref", new XAttribute("ref", "product-" + key))),
                X("license-group-ref-list", X("license-group-ref", new XAttribute("ref", group))),
                X("meta", Meta("license_type", "borrowed"), Organisation()),
                X("constraints", Constraint("valid_from", from), Constraint("valid_until", until)));
            var token = X("token", new XAttribute("id", "token-qr-" + code), X("key", "qr-" + code), X("type", "qr"), X("code", code),
                X("license-group-ref-list", X("license-group-ref", new XAttribute("ref", group))),
                X("meta", Organisation()),
                X("constraints", Constraint("valid_from", from), Constraint("valid_until", until), Constraint("license_valid_until", until)));
            return X("list-licenses-result", X("license-list", license), X("product-list", ProductXml(product)), X("token-list", token));
        }

        /// <summary>
        /// The subscription a user bought in the shop: the subscription product, a subscribed licence for it from the
        /// day the account was seeded for the subscription's months, and the serial code's token.
        /// </summary>
        private XElement SubscriptionLicenses(User user)
        {
            var product = subscriptions.FirstOrDefault(p => (string)p.Attribute("key") == user.Subscription)
                          ?? throw Malformed($"Unknown subscription '{user.Subscription}'.");
            var key = (string)product.Attribute("key");
            string from = Time(user.Seeded), until = Time(user.Seeded.AddMonths((int)product.Attribute("months")));
            var group = "license-group-serial-" + user.Serial;
            XElement Constraint(string name, string value) => X("constraints-property", new XAttribute("name", name), value);
            var license = X("license", new XAttribute("id", "license-serial-" + user.Serial), X("key", "serial-" + user.Serial + "-" + key), X("revision", 1),
                X("product-ref-list", X("product-ref", new XAttribute("ref", "product-" + key))),
                X("license-group-ref-list", X("license-group-ref", new XAttribute("ref", group))),
                X("meta", Meta("license_type", "subscribed"), Meta("store_type", "evrovo"), Meta("description", (string)product.Attribute("title"))),
                X("constraints", Constraint("valid_from", from), Constraint("valid_until", until)));
            var token = X("token", new XAttribute("id", "token-serial-" + user.Serial), X("key", "serial-" + user.Serial), X("type", "serial"), X("code", user.Serial),
                X("license-group-ref-list", X("license-group-ref", new XAttribute("ref", group))),
                X("constraints", Constraint("valid_from", from), Constraint("valid_until", until), Constraint("license_valid_until", until)));
            return X("list-licenses-result", X("license-list", license), X("product-list", ProductXml(product)), X("token-list", token));
        }

        private XElement ActivateLicense(Dictionary<string, string> form)
        {
            Require(form, "user-key");
            var licenseKey = Require(form, "license-key");
            var tokenType = Require(form, "token-type");
            Require(form, "token-code");
            switch (tokenType)
            {
                case "qr": throw new ServiceFault("TOKEN_EVROVO_QR_UNKNOWN", "This licence server activates no QR codes.");
                case "selmerex2": throw new ServiceFault("SELMEREX_NO_PROVISIONING", $"No library provisioning for licence '{licenseKey}'.");
                default: throw new ServiceFault("TOKEN_CONSTRAINT_VIOLATED", $"Licence '{licenseKey}' cannot be activated with a '{tokenType}' token.");
            }
        }

        // ------------- support and messages -------------

        private XElement SupportRequest(Dictionary<string, string> form)
        {
            var request = X("support-request", X("key", "support-" + (supportRequests.Count + 1)), X("email", Require(form, "email")),
                X("body", Require(form, "body")), X("device-information", form.TryGetValue("device-information", out var info) ? info : null),
                X("received", Now()));
            supportRequests.Add(request);
            return X("support-request-result", X("support-request", request.Element(Ns + "key"), request.Element(Ns + "email"), request.Element(Ns + "received")));
        }

        private XElement ListNotifications(Dictionary<string, string> form)
        {
            var userKey = Require(form, "user-key");
            var startupOnly = form.TryGetValue("startup", out var startup) && ParseBool(startup, "startup");
            var notes = users.FirstOrDefault(u => u.Key == userKey)?.Notes ?? new List<Note>();
            return X("list-notifications-result", X("notification-list", notes.Where(n => !startupOnly || n.Read == null).Select(NoteXml)));
        }

        private XElement MarkNotificationRead(Dictionary<string, string> form)
        {
            var userKey = Require(form, "user-key");
            var noteKey = Require(form, "notification-key");
            var read = !form.TryGetValue("read", out var r) || ParseBool(r, "read");
            var note = users.FirstOrDefault(u => u.Key == userKey)?.Notes.FirstOrDefault(n => n.Key == noteKey)
                       ?? throw Malformed($"No notification '{noteKey}' for user '{userKey}'.");
            note.Read = read ? DateTime.UtcNow : (DateTime?)null;
            return X("mark-notification-read-result", NoteXml(note));
        }

        private static XElement NoteXml(Note note)
        {
            return X("notification", new XAttribute("id", "notification-" + note.Key), X("key", note.Key), X("title", note.Title),
                X("message", note.Message), X("image-url"), X("link-url", note.LinkUrl), X("publication-date", Time(note.Published)),
                X("read", note.Read.HasValue ? Time(note.Read.Value) : null));
        }

        // ------------- helpers -------------

        private static XElement X(string name, params object[] content) => new XElement(Ns + name, content);

        private static XElement Meta(string name, string value) => X("meta-property", new XAttribute("name", name), value);

        private static XElement Data(string name, string value) => string.IsNullOrEmpty(value) ? null : X("data", new XAttribute("name", name), value);

        private static string Now() => Time(DateTime.UtcNow);

        private static string Time(DateTime utc) => utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");

        private static string Date(DateTime utc) => utc.ToString("yyyy-MM-dd");

        private static bool ParseBool(string value, string field) =>
            bool.TryParse(value, out var result) ? result : throw Malformed($"Field '{field}' must be true or false.");

        /// <summary>Locales as the app writes them (PenguinLocale.ToString: "nl_be"); "nl-BE" is accepted too.</summary>
        private static string CheckLocale(string locale)
        {
            if (!Regex.IsMatch(locale, "^[a-zA-Z]{2,3}[-_][a-zA-Z]{2}$")) throw Malformed($"Bad locale '{locale}'.");
            return locale.ToLowerInvariant().Replace('-', '_');
        }

        private static bool SameLocale(string a, string b) =>
            a != null && b != null && string.Equals(a.Replace('-', '_'), b.Replace('-', '_'), StringComparison.OrdinalIgnoreCase);
    }
}
