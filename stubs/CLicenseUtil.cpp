// Stand-in for CLicenseUtil.dll, the native license library that Garmetec.License.File calls,
// which is not shipped here. Written from its callers (LicInterop, EchLicEnumeratorInterop) and
// shared/stand-in.md: documents are XML held by pugixml in a table of int handles.
#include <pugixml.hpp>

#include <dlfcn.h>
#include <unistd.h>

#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <filesystem>
#include <map>
#include <memory>
#include <mutex>
#include <sstream>
#include <string>

namespace
{
    // EchLicSts values that this library returns.
    enum Sts
    {
        Good = 0, OpenFailed = 1, InvalidFormat = 2, MustBeLoaded = 13, AlreadyLoaded = 35,
        InvalidHandle = 38, FailedToLoadSchema = 44
    };

    // Guards the tables: finalizers close handles on another thread.
    std::recursive_mutex g_mutex;
    std::map<int, std::unique_ptr<pugi::xml_document>> g_docs;
    int g_nextHandle = 1;

    // The order of a document's children, as LicenseSchema.xsd gives it.
    const char* const g_childOrder[] = {
        "Comment", "UserNotes", "Expiration", "RequestParam", "Feature", "MachineLock", "Signature" };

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
            root.attribute("SchemaVersion").set_value(version);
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
}
