// Stand-in for CLicenseUtil.dll, the native license library that Garmetec.License.File calls,
// which is not shipped here. Written from its callers (LicInterop, EchLicEnumeratorInterop) and
// shared/stand-in.md: documents are XML held by pugixml in a table of int handles.
#include <pugixml.hpp>

#include <dlfcn.h>
#include <sys/utsname.h>
#include <unistd.h>

#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <ctime>
#include <filesystem>
#include <fstream>
#include <map>
#include <memory>
#include <mutex>
#include <sstream>
#include <string>
#include <vector>

namespace
{
    // EchLicSts values that this library returns.
    enum Sts
    {
        Good = 0, OpenFailed = 1, InvalidFormat = 2, LicenseNotFound = 4, LicenseSignatureInvalid = 6,
        MachineLockInvalid = 7, NodeNotFound = 10, MustBeLoaded = 13, CannotAccessHardwareProperties = 14,
        FailedToSaveFile = 15, BadMachineLockCode = 24, BadLicensePath = 29, UnexpectedLicenseType = 31,
        InvalidExpiration = 33, LicenseExpired = 34, AlreadyLoaded = 35, InvalidHandle = 38,
        KeyNotInstalled = 39, InvalidDocumentType = 40, LicenseContentMismatch = 41, FailedToLoadSchema = 44,
        ServerValidationFailed = 46
    };

    // Guards the tables: finalizers close handles on another thread.
    std::recursive_mutex g_mutex;
    std::map<int, std::unique_ptr<pugi::xml_document>> g_docs;
    // Each enumerator's next license type to look at.
    std::map<int, int> g_enumerators;
    int g_nextHandle = 1;

    // The alphabet of manual machine lock codes: 0-9 and A-Z without I, L, O and U.
    const char g_codeAlphabet[] = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";

    // The order of a document's children, as LicenseSchema.xsd gives it.
    const char* const g_childOrder[] = {
        "Comment", "UserNotes", "Expiration", "RequestParam", "Feature", "MachineLock", "Signature" };

    struct Lock
    {
        std::string category, name, value;
    };

    std::string Utf8(const char16_t* s)
    {
        std::string r;
        for (; s && *s; ++s)
        {
            uint32_t c = *s;
            if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
                c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
            if (c < 0x80)
                r += char(c);
            else
            {
                int n = c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
                r += char((0xFF << (7 - n)) | (c >> (6 * n)));
                while (n--)
                    r += char(0x80 | ((c >> (6 * n)) & 0x3F));
            }
        }
        return r;
    }

    char* Out(const std::string& s)
    {
        char* p = static_cast<char*>(std::malloc(s.size() + 1));
        std::memcpy(p, s.c_str(), s.size() + 1);
        return p;
    }

    // The folder that holds this library, where LicenseSchema.xsd and the store lie.
    std::filesystem::path LibraryFolder()
    {
        Dl_info info{};
        dladdr(reinterpret_cast<void*>(&LibraryFolder), &info);
        return std::filesystem::absolute(info.dli_fname ? info.dli_fname : ".").parent_path();
    }

    std::string SchemaPath()
    {
        return (LibraryFolder() / "LicenseSchema.xsd").string();
    }

    // The installed license of a type, in the store beside the library.
    std::filesystem::path StorePath(int type)
    {
        return LibraryFolder() / "Licenses" / (std::to_string(type) + ".xml");
    }

    int InstalledSchemaVersion(unsigned& version)
    {
        pugi::xml_document schema;
        pugi::xml_attribute attr;
        if (schema.load_file(SchemaPath().c_str()))
            attr = schema.document_element().attribute("version");
        if (!attr)
            return FailedToLoadSchema;
        version = attr.as_uint();
        return Good;
    }

    // Looks up an open document: MustBeLoaded for handle 0, InvalidHandle for an unknown one.
    int Find(int h, pugi::xml_node& root)
    {
        if (h == 0)
            return MustBeLoaded;
        auto it = g_docs.find(h);
        if (it == g_docs.end())
            return InvalidHandle;
        root = it->second->document_element();
        return Good;
    }

    bool IsOpen(int h)
    {
        return g_docs.count(h) != 0;
    }

    int Store(std::unique_ptr<pugi::xml_document> doc, int* pH)
    {
        *pH = g_nextHandle++;
        g_docs[*pH] = std::move(doc);
        return Good;
    }

    int Rank(const char* name)
    {
        int i = 0;
        while (i < 7 && std::strcmp(g_childOrder[i], name) != 0)
            ++i;
        return i;
    }

    // Adds a child in its place in the schema's order.
    pugi::xml_node AddChild(pugi::xml_node root, const char* name)
    {
        for (pugi::xml_node c = root.first_child(); c; c = c.next_sibling())
            if (Rank(c.name()) > Rank(name))
                return root.insert_child_before(name, c);
        return root.append_child(name);
    }

    pugi::xml_node Child(pugi::xml_node root, const char* name)
    {
        pugi::xml_node c = root.child(name);
        return c ? c : AddChild(root, name);
    }

    // Opens a document into *pH, from a file or from text.
    int Open(bool fromFile, const std::string& source, int* pH, char** pExplanation)
    {
        *pExplanation = nullptr;
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        if (IsOpen(*pH))
        {
            *pExplanation = Out("a document is already open in this handle");
            return AlreadyLoaded;
        }
        auto doc = std::make_unique<pugi::xml_document>();
        pugi::xml_parse_result result = fromFile ? doc->load_file(source.c_str()) : doc->load_string(source.c_str());
        if (result.status == pugi::status_file_not_found || result.status == pugi::status_io_error)
        {
            *pExplanation = Out("cannot read " + source + ": " + result.description());
            return OpenFailed;
        }
        if (!result)
        {
            *pExplanation = Out(std::string(result.description()) + " at offset " + std::to_string(result.offset));
            return InvalidFormat;
        }
        std::string root = doc->document_element().name();
        if (root != "License" && root != "Request")
        {
            *pExplanation = Out("the root element is <" + root + ">, not <License> or <Request>");
            return InvalidFormat;
        }
        *pExplanation = Out("");
        return Store(std::move(doc), pH);
    }

    int GetAttribute(int h, const char* name, char** pValue)
    {
        *pValue = nullptr;
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int sts = Find(h, root);
        if (sts == Good)
            *pValue = Out(root.attribute(name).as_string());
        return sts;
    }

    int GetUInt(int h, const char* name, uint32_t* pValue)
    {
        *pValue = 0;
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int sts = Find(h, root);
        if (sts == Good)
            *pValue = root.attribute(name).as_uint();
        return sts;
    }

    int GetText(int h, const char* name, char** pValue)
    {
        *pValue = nullptr;
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int sts = Find(h, root);
        if (sts == Good)
            *pValue = Out(root.child(name).text().get());
        return sts;
    }

    int SetText(int h, const char* name, const char16_t* value)
    {
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int sts = Find(h, root);
        if (sts == Good)
            Child(root, name).text().set(Utf8(value).c_str());
        return sts;
    }

    void SetAttribute(pugi::xml_node node, const char* name, const std::string& value)
    {
        pugi::xml_attribute attr = node.attribute(name);
        (attr ? attr : node.append_attribute(name)).set_value(value.c_str());
    }

    std::unique_ptr<pugi::xml_document> NewDocument(const char* rootName, int type, unsigned schemaVersion,
        const std::string& edition, const std::string& id, unsigned revision, const std::string& hostName)
    {
        auto doc = std::make_unique<pugi::xml_document>();
        pugi::xml_node root = doc->append_child(rootName);
        SetAttribute(root, "SchemaVersion", std::to_string(schemaVersion));
        SetAttribute(root, "LicenseType", std::to_string(type));
        SetAttribute(root, "ProductEdition", edition);
        SetAttribute(root, "LicenseId", id);
        SetAttribute(root, "Revision", std::to_string(revision));
        SetAttribute(root, "HostName", hostName);
        return doc;
    }

    // The checks before a document is created into *pH.
    int CheckNew(int h, int type)
    {
        if (IsOpen(h))
            return AlreadyLoaded;
        return type < 0 || type > 3 ? UnexpectedLicenseType : Good;
    }

    std::string Trim(const std::string& s)
    {
        size_t first = s.find_first_not_of(" \t\r\n");
        return first == std::string::npos ? "" : s.substr(first, s.find_last_not_of(" \t\r\n") - first + 1);
    }

    // This machine's locks, read at each call; one that can't be read is left out.
    std::vector<Lock> MachineLocks()
    {
        std::vector<Lock> locks;
        std::ifstream cpuinfo("/proc/cpuinfo");
        std::string line, model;
        while (model.empty() && std::getline(cpuinfo, line))
            if (line.rfind("model name", 0) == 0 && line.find(':') != std::string::npos)
                model = Trim(line.substr(line.find(':') + 1));
        utsname system{};
        if (model.empty() && uname(&system) == 0)
            model = system.machine;
        if (!model.empty())
            locks.push_back({ "Cpu", "Model", model });
        std::ifstream machineIdFile("/etc/machine-id");
        std::string machineId;
        std::getline(machineIdFile, machineId);
        if (!Trim(machineId).empty())
            locks.push_back({ "Os", "MachineId", Trim(machineId) });
        return locks;
    }

    void AddLock(pugi::xml_node root, const Lock& lock)
    {
        pugi::xml_node e = AddChild(root, "MachineLock");
        SetAttribute(e, "Category", lock.category);
        SetAttribute(e, "Name", lock.name);
        SetAttribute(e, "Value", lock.value);
    }

    // The entry of that name (and category, for a machine lock) among the root's tag children.
    pugi::xml_node Entry(pugi::xml_node root, const char* tag, const std::string& category, const std::string& name)
    {
        bool isLock = std::strcmp(tag, "MachineLock") == 0;
        for (pugi::xml_node e = root.child(tag); e; e = e.next_sibling(tag))
            if (name == e.attribute("Name").as_string() && (!isLock || category == e.attribute("Category").as_string()))
                return e;
        return pugi::xml_node();
    }

    int SetEntry(int h, const char* tag, const char16_t* category, const char16_t* name, const char16_t* value)
    {
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int sts = Find(h, root);
        if (sts != Good)
            return sts;
        pugi::xml_node e = Entry(root, tag, Utf8(category), Utf8(name));
        if (!e)
        {
            e = AddChild(root, tag);
            if (std::strcmp(tag, "MachineLock") == 0)
                SetAttribute(e, "Category", Utf8(category));
            SetAttribute(e, "Name", Utf8(name));
        }
        SetAttribute(e, "Value", Utf8(value));
        return Good;
    }

    int GetEntry(int h, const char* tag, const char16_t* category, const char16_t* name, char** pValue)
    {
        *pValue = nullptr;
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int sts = Find(h, root);
        if (sts != Good)
            return sts;
        pugi::xml_node e = Entry(root, tag, Utf8(category), Utf8(name));
        if (!e)
            return NodeNotFound;
        *pValue = Out(e.attribute("Value").as_string());
        return Good;
    }

    // Gives the entry after the previous one, or the first where there is no previous name.
    int GetNextEntry(int h, const char* tag, const char16_t* prevCategory, const char16_t* prevName,
        char** pCategory, char** pName, char** pValue)
    {
        if (pCategory)
            *pCategory = nullptr;
        *pName = *pValue = nullptr;
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int sts = Find(h, root);
        if (sts != Good)
            return sts;
        std::string category = Utf8(prevCategory), name = Utf8(prevName);
        pugi::xml_node e = category.empty() && name.empty() ? root.child(tag)
            : Entry(root, tag, category, name).next_sibling(tag);
        if (!e)
            return NodeNotFound;
        if (pCategory)
            *pCategory = Out(e.attribute("Category").as_string());
        *pName = Out(e.attribute("Name").as_string());
        *pValue = Out(e.attribute("Value").as_string());
        return Good;
    }

    int Save(int h, const char* rootName, const char16_t* path)
    {
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int sts = Find(h, root);
        if (sts != Good)
            return sts;
        if (std::strcmp(root.name(), rootName) != 0)
            return InvalidDocumentType;
        return g_docs[h]->save_file(Utf8(path).c_str()) ? Good : FailedToSaveFile;
    }

    long Today()
    {
        return long(std::time(nullptr) / 86400);
    }

    // The day number of a date since 1970, and whether the date is in the calendar.
    bool DayNumber(unsigned day, unsigned month, unsigned year, long& days)
    {
        std::tm t{};
        t.tm_mday = int(day);
        t.tm_mon = int(month) - 1;
        t.tm_year = int(year) - 1900;
        days = long(timegm(&t) / 86400);
        return t.tm_mday == int(day) && t.tm_mon == int(month) - 1 && t.tm_year == int(year) - 1900;
    }

    int SetExpiration(int h, unsigned day, unsigned month, unsigned year)
    {
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        long days;
        int sts = Find(h, root);
        if (sts != Good)
            return sts;
        if (!DayNumber(day, month, year, days))
            return InvalidExpiration;
        pugi::xml_node e = Child(root, "Expiration");
        SetAttribute(e, "Day", std::to_string(day));
        SetAttribute(e, "Month", std::to_string(month));
        SetAttribute(e, "Year", std::to_string(year));
        return Good;
    }

    std::vector<Lock> DocumentLocks(pugi::xml_node root)
    {
        std::vector<Lock> locks;
        for (pugi::xml_node e = root.child("MachineLock"); e; e = e.next_sibling("MachineLock"))
            locks.push_back({ e.attribute("Category").as_string(), e.attribute("Name").as_string(),
                e.attribute("Value").as_string() });
        return locks;
    }

    // The 64-bit FNV-1a hash of the lock values, as three groups of five alphabet characters.
    std::string ManualCode(const std::vector<Lock>& locks)
    {
        uint64_t hash = 14695981039346656037ull;
        for (const Lock& l : locks)
            for (unsigned char c : l.value)
                hash = (hash ^ c) * 1099511628211ull;
        char digits[15];
        for (int i = 14; i >= 0; --i, hash >>= 5)
            digits[i] = g_codeAlphabet[hash & 31];
        return std::string(digits, 5) + "-" + std::string(digits + 5, 5) + "-" + std::string(digits + 10, 5);
    }

    // True where the text is not groups of five alphabet characters joined by '-', with the start
    // and end indexes of the first faulty group.
    bool FormatError(const char16_t* text, int& start, int& end)
    {
        std::u16string s = text ? text : u"";
        start = end = 0;
        for (size_t groupStart = 0, i = 0; i <= s.size(); ++i)
        {
            if (i < s.size() && s[i] != u'-')
                continue;
            bool good = i - groupStart == 5;
            for (size_t j = groupStart; j < i; ++j)
                good = good && s[j] < 128 && std::strchr(g_codeAlphabet, char(s[j]));
            if (!good)
            {
                start = int(groupStart);
                end = int(i);
                return true;
            }
            groupStart = i + 1;
        }
        return false;
    }

    int CreateManual(const char* rootName, int type, unsigned schemaVersion, const char16_t* edition,
        const char16_t* id, unsigned revision, const char16_t* code, int* pH)
    {
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        int start, end;
        int sts = CheckNew(*pH, type);
        if (sts != Good)
            return sts;
        if (FormatError(code, start, end))
            return BadMachineLockCode;
        auto doc = NewDocument(rootName, type, schemaVersion, Utf8(edition), Utf8(id), revision, "");
        AddLock(doc->document_element(), { "Manual", "Code", Utf8(code) });
        return Store(std::move(doc), pH);
    }

    // Whether a document's lock holds this machine's value (this machine's code for Manual/Code).
    bool MatchesThisMachine(const Lock& lock, const std::vector<Lock>& here)
    {
        if (lock.category == "Manual" && lock.name == "Code")
            return lock.value == ManualCode(here);
        for (const Lock& l : here)
            if (l.category == lock.category && l.name == lock.name)
                return l.value == lock.value;
        return false;
    }

    // The day number of the root's expiration date; false where it has none.
    bool ExpirationDay(pugi::xml_node root, long& days)
    {
        pugi::xml_node e = root.child("Expiration");
        DayNumber(e.attribute("Day").as_uint(), e.attribute("Month").as_uint(), e.attribute("Year").as_uint(), days);
        return e;
    }

    // No vendor key is installed, so no license passes: the checks run in order, and the first
    // that fails is named.
    int Validate(pugi::xml_node root, std::string& why)
    {
        long days;
        if (std::strcmp(root.name(), "License") != 0)
        {
            why = "document type: a request is not a license";
            return InvalidDocumentType;
        }
        if (ExpirationDay(root, days) && days < Today())
        {
            why = "expiration: the license has expired";
            return LicenseExpired;
        }
        std::vector<Lock> here = MachineLocks();
        for (const Lock& l : DocumentLocks(root))
            if (!MatchesThisMachine(l, here))
            {
                why = "machine lock: " + l.category + "/" + l.name + " differs from this machine's";
                return MachineLockInvalid;
            }
        if (root.child("Signature").text().empty())
        {
            why = "signature: the license is not signed";
            return LicenseSignatureInvalid;
        }
        why = "signature: no vendor key is installed to verify it";
        return KeyNotInstalled;
    }
}

extern "C"
{
    void FreeLicenseString(char** pString)
    {
        std::free(*pString);
        *pString = nullptr;
    }

    void CloseLicenseDocument(int* pH)
    {
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        g_docs.erase(*pH);
        *pH = 0;
    }

    int OpenLicenseDocumentFile(const char16_t* path, int* pH, char** pExplanation)
    {
        return Open(true, Utf8(path), pH, pExplanation);
    }

    int LoadFromXmlString(const char16_t* xml, int* pH, char** pExplanation)
    {
        return Open(false, Utf8(xml), pH, pExplanation);
    }

    int GetXmlString(int h, char** pXml)
    {
        *pXml = nullptr;
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int sts = Find(h, root);
        if (sts == Good)
        {
            std::ostringstream text;
            g_docs[h]->save(text);
            *pXml = Out(text.str());
        }
        return sts;
    }

    int GetFullSchemaPath(char** pPath)
    {
        *pPath = Out(SchemaPath());
        return Good;
    }

    int GetCurrentlyInstalledSchemaVersion(uint32_t* pVersion)
    {
        unsigned version = 0;
        int sts = InstalledSchemaVersion(version);
        *pVersion = version;
        return sts;
    }

    int GetDocumentSchemaVersion(int h, uint32_t* pVersion)
    {
        return GetUInt(h, "SchemaVersion", pVersion);
    }

    int OverrideDocumentSchemaVersion(int h, uint32_t version)
    {
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int sts = Find(h, root);
        if (sts == Good)
            SetAttribute(root, "SchemaVersion", std::to_string(version));
        return sts;
    }

    int GetDocumentType(int h, int* pType)
    {
        *pType = 0;
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int sts = Find(h, root);
        if (sts == Good)
            *pType = std::strcmp(root.name(), "License") == 0 ? 1 : 0;
        return sts;
    }

    int GetLicenseType(int h, int* pType)
    {
        *pType = -1;
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int sts = Find(h, root);
        if (sts == Good)
            *pType = root.attribute("LicenseType").as_int(-1);
        return sts;
    }

    int GetProductEdition(int h, char** pValue)
    {
        return GetAttribute(h, "ProductEdition", pValue);
    }

    int GetLicenseId(int h, char** pValue)
    {
        return GetAttribute(h, "LicenseId", pValue);
    }

    int GetHostName(int h, char** pValue)
    {
        return GetAttribute(h, "HostName", pValue);
    }

    int GetLicenseRevision(int h, uint32_t* pRevision)
    {
        return GetUInt(h, "Revision", pRevision);
    }

    int GetComment(int h, char** pValue)
    {
        return GetText(h, "Comment", pValue);
    }

    int SetComment(int h, const char16_t* value)
    {
        return SetText(h, "Comment", value);
    }

    int GetUserNotes(int h, char** pValue)
    {
        return GetText(h, "UserNotes", pValue);
    }

    int SetUserNotes(int h, const char16_t* value)
    {
        return SetText(h, "UserNotes", value);
    }

    int CreateRequest(int type, const char16_t* edition, const char16_t* id, int* pH)
    {
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        unsigned schemaVersion = 0;
        int sts = CheckNew(*pH, type);
        if (sts == Good)
            sts = InstalledSchemaVersion(schemaVersion);
        if (sts != Good)
            return sts;
        std::vector<Lock> locks = MachineLocks();
        if (locks.empty())
            return CannotAccessHardwareProperties;
        char hostName[256] = "";
        gethostname(hostName, sizeof hostName - 1);
        auto doc = NewDocument("Request", type, schemaVersion, Utf8(edition), Utf8(id), 0, hostName);
        for (const Lock& l : locks)
            AddLock(doc->document_element(), l);
        return Store(std::move(doc), pH);
    }

    int CreateLicense(int hRequest, const char16_t* id, uint32_t revision, int* pH)
    {
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node request;
        int sts = Find(hRequest, request);
        if (sts != Good)
            return sts;
        if (std::strcmp(request.name(), "Request") != 0)
            return InvalidDocumentType;
        if (IsOpen(*pH))
            return AlreadyLoaded;
        auto doc = NewDocument("License", request.attribute("LicenseType").as_int(-1),
            request.attribute("SchemaVersion").as_uint(), request.attribute("ProductEdition").as_string(),
            Utf8(id), revision, request.attribute("HostName").as_string());
        for (const char* tag : { "RequestParam", "Feature", "MachineLock" })
            for (pugi::xml_node c = request.child(tag); c; c = c.next_sibling(tag))
                doc->document_element().append_copy(c);
        return Store(std::move(doc), pH);
    }

    int SaveRequest(int h, const char16_t* path)
    {
        return Save(h, "Request", path);
    }

    int SaveLicense(int h, const char16_t* path)
    {
        return Save(h, "License", path);
    }

    int SetRequestParam(int h, const char16_t* name, const char16_t* value)
    {
        return SetEntry(h, "RequestParam", nullptr, name, value);
    }

    int GetRequestParam(int h, const char16_t* name, char** pValue)
    {
        return GetEntry(h, "RequestParam", nullptr, name, pValue);
    }

    int GetNextRequestParam(int h, const char16_t* prevName, char** pName, char** pValue)
    {
        return GetNextEntry(h, "RequestParam", nullptr, prevName, nullptr, pName, pValue);
    }

    int SetFeature(int h, const char16_t* name, const char16_t* value)
    {
        return SetEntry(h, "Feature", nullptr, name, value);
    }

    int GetFeature(int h, const char16_t* name, char** pValue)
    {
        return GetEntry(h, "Feature", nullptr, name, pValue);
    }

    int GetNextFeature(int h, const char16_t* prevName, char** pName, char** pValue)
    {
        return GetNextEntry(h, "Feature", nullptr, prevName, nullptr, pName, pValue);
    }

    int SetMachineLock(int h, const char16_t* category, const char16_t* name, const char16_t* value)
    {
        return SetEntry(h, "MachineLock", category, name, value);
    }

    int GetMachineLock(int h, const char16_t* category, const char16_t* name, char** pValue)
    {
        return GetEntry(h, "MachineLock", category, name, pValue);
    }

    int GetNextMachineLock(int h, const char16_t* prevCategory, const char16_t* prevName,
        char** pCategory, char** pName, char** pValue)
    {
        return GetNextEntry(h, "MachineLock", prevCategory, prevName, pCategory, pName, pValue);
    }

    int SetExpirationDate(int h, uint32_t day, uint32_t month, uint32_t year)
    {
        return SetExpiration(h, day, month, year);
    }

    int SetExpirationDateInDays(int h, uint32_t numberOfDaysFromNow)
    {
        std::time_t seconds = std::time_t(Today() + long(numberOfDaysFromNow)) * 86400;
        std::tm t{};
        gmtime_r(&seconds, &t);
        return SetExpiration(h, unsigned(t.tm_mday), unsigned(t.tm_mon + 1), unsigned(t.tm_year + 1900));
    }

    int GetLicenseExpiration(int h, uint8_t* pExpires, uint8_t* pExpired, uint32_t* pFullDaysLeft,
        uint32_t* pDay, uint32_t* pMonth, uint32_t* pYear)
    {
        *pExpires = *pExpired = 0;
        *pFullDaysLeft = *pDay = *pMonth = *pYear = 0;
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int sts = Find(h, root);
        pugi::xml_node e = root.child("Expiration");
        if (sts != Good || !e)
            return sts;
        *pDay = e.attribute("Day").as_uint();
        *pMonth = e.attribute("Month").as_uint();
        *pYear = e.attribute("Year").as_uint();
        long days = 0, today = Today();
        DayNumber(*pDay, *pMonth, *pYear, days);
        *pExpires = 1;
        *pExpired = days < today ? 1 : 0;
        *pFullDaysLeft = days < today ? 0 : uint32_t(days - today);
        return Good;
    }

    int GenerateManualMachineLockCode(char** pCode)
    {
        std::vector<Lock> locks = MachineLocks();
        *pCode = locks.empty() ? nullptr : Out(ManualCode(locks));
        return locks.empty() ? CannotAccessHardwareProperties : Good;
    }

    uint8_t ValidateEncodedStringFormat(const char16_t* text, int* pStart, int* pEnd)
    {
        return FormatError(text, *pStart, *pEnd) ? 1 : 0;
    }

    int CreateManualRequest(int type, uint32_t schemaVersion, const char16_t* edition, const char16_t* id,
        const char16_t* code, int* pH)
    {
        return CreateManual("Request", type, schemaVersion, edition, id, 0, code, pH);
    }

    int CreateManualLicense(int type, uint32_t schemaVersion, const char16_t* edition, const char16_t* id,
        uint32_t revision, const char16_t* code, int* pH)
    {
        return CreateManual("License", type, schemaVersion, edition, id, revision, code, pH);
    }

    int CompareRequestWithManualLock(int h, const char16_t* code)
    {
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int start, end;
        int sts = Find(h, root);
        if (sts != Good)
            return sts;
        if (std::strcmp(root.name(), "Request") != 0)
            return InvalidDocumentType;
        if (FormatError(code, start, end))
            return BadMachineLockCode;
        pugi::xml_node manual = Entry(root, "MachineLock", "Manual", "Code");
        std::string expected = manual ? manual.attribute("Value").as_string() : ManualCode(DocumentLocks(root));
        return Utf8(code) == expected ? Good : MachineLockInvalid;
    }

    int SignManualLicense(int h, const char16_t* signature)
    {
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int start, end;
        int sts = Find(h, root);
        if (sts != Good)
            return sts;
        if (std::strcmp(root.name(), "License") != 0)
            return InvalidDocumentType;
        if (FormatError(signature, start, end))
            return InvalidFormat;
        Child(root, "Signature").text().set(Utf8(signature).c_str());
        return Good;
    }

    int GetLicenseSignature(int h, char** pSignature)
    {
        return GetText(h, "Signature", pSignature);
    }

    int ValidateLicense(int h, char** pExplanation)
    {
        *pExplanation = nullptr;
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        std::string why;
        int sts = Find(h, root);
        if (sts == Good)
        {
            sts = Validate(root, why);
            *pExplanation = Out(why);
        }
        return sts;
    }

    // The license server's stand-in: it is reached, and always refuses.
    int ValidateWithServer(int h, uint8_t* pContactSucceeded)
    {
        *pContactSucceeded = 0;
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int sts = Find(h, root);
        if (sts != Good)
            return sts;
        *pContactSucceeded = 1;
        return ServerValidationFailed;
    }

    int InstallLicense(int h, char** pExplanation, int validatePriorToInstalling)
    {
        *pExplanation = nullptr;
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        pugi::xml_node root;
        int sts = Find(h, root);
        if (sts == Good && validatePriorToInstalling)
            sts = ValidateLicense(h, pExplanation);
        if (sts != Good)
            return sts;
        std::filesystem::path path = StorePath(root.attribute("LicenseType").as_int(-1));
        std::error_code error;
        std::filesystem::create_directories(path.parent_path(), error);
        return g_docs[h]->save_file(path.c_str()) ? Good : FailedToSaveFile;
    }

    int OpenInstalledLicense(int type, int* pH, char** pExplanation)
    {
        std::filesystem::path path = StorePath(type);
        if (std::filesystem::exists(path))
            return Open(true, path.string(), pH, pExplanation);
        *pExplanation = Out("no license of type " + std::to_string(type) + " is installed");
        return LicenseNotFound;
    }

    int DeleteLicense(int type)
    {
        std::error_code error;
        return std::filesystem::remove(StorePath(type), error) ? Good : LicenseNotFound;
    }

    int DeleteLicenseFile(const char16_t* path)
    {
        std::error_code error;
        return std::filesystem::remove(Utf8(path), error) ? Good : BadLicensePath;
    }

    int CreateLicenseEnumerator(int* pH)
    {
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        *pH = g_nextHandle++;
        g_enumerators[*pH] = 0;
        return Good;
    }

    void FreeLicenseEnumerator(int* pH)
    {
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        g_enumerators.erase(*pH);
        *pH = 0;
    }

    int GetInstalledLicenseCount(uint32_t* pCount)
    {
        *pCount = 0;
        for (int type = 0; type <= 3; ++type)
            *pCount += std::filesystem::exists(StorePath(type)) ? 1 : 0;
        return Good;
    }

    int GetNextLicense(int h, char** pPath, int* pType)
    {
        *pPath = nullptr;
        *pType = -1;
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        auto it = g_enumerators.find(h);
        if (it == g_enumerators.end())
            return h == 0 ? MustBeLoaded : InvalidHandle;
        while (it->second <= 3)
        {
            int type = it->second++;
            if (std::filesystem::exists(StorePath(type)))
            {
                *pPath = Out(StorePath(type).string());
                *pType = type;
                return Good;
            }
        }
        return LicenseNotFound;
    }

    int ResetLicenseEnumerator(int h)
    {
        std::lock_guard<std::recursive_mutex> lock(g_mutex);
        auto it = g_enumerators.find(h);
        if (it == g_enumerators.end())
            return h == 0 ? MustBeLoaded : InvalidHandle;
        it->second = 0;
        return Good;
    }

    // Compares the two licenses with their UserNotes left out.
    int CompareLicenses(const char16_t* serverXml, const char16_t* clientXml)
    {
        const char16_t* texts[] = { serverXml, clientXml };
        std::string raw[2];
        for (int i = 0; i < 2; ++i)
        {
            pugi::xml_document doc;
            if (!doc.load_string(Utf8(texts[i]).c_str()))
                return InvalidFormat;
            while (doc.document_element().remove_child("UserNotes"))
            {
            }
            std::ostringstream text;
            doc.save(text, "", pugi::format_raw);
            raw[i] = text.str();
        }
        return raw[0] == raw[1] ? Good : LicenseContentMismatch;
    }
}
