/*
 * Stand-in for wlanapi.dll, the Windows WLAN API, which Mono does not have. Built as
 * libwlanapi.so beside the programs, where Mono finds DllImport("wlanapi.dll"), it exports the
 * functions that SoldaZa's WlanClient declares, with the struct layouts it marshals, and answers
 * from the machine description (STUBS_MACHINE), its "wlan" list: one object per interface,
 * { "description": "...", "state": "Connected", "signalQuality": 80, "rxRate": 866700 }
 * (state a WLAN_INTERFACE_STATE name, as in Wlan.WlanInterfaceState). Interface i (from 0) has
 * the GUID whose first byte is i + 1. Only a connected interface has a current connection. With
 * no "wlan" part, opening fails as on a machine without the WLAN service.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include "description.h"

#define ERROR_SUCCESS 0
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INVALID_PARAMETER 87
#define ERROR_SERVICE_NOT_ACTIVE 1062
#define ERROR_NOT_FOUND 1168
#define ERROR_INVALID_STATE 5023
#define OPCODE_CURRENT_CONNECTION 7
#define STATE_CONNECTED 1
#define MAX_INTERFACES 16

typedef struct {
    unsigned char guid[16];
    uint16_t description[256];
    int32_t state;
} interface_info;

typedef struct {
    uint32_t count;
    uint32_t index;
    interface_info items[];
} interface_info_list;

typedef struct {
    int32_t state;
    int32_t connection_mode;
    uint16_t profile_name[256];
    /* association attributes */
    uint32_t ssid_length;
    unsigned char ssid[32];
    int32_t bss_type;
    unsigned char bssid[6];
    int32_t phy_type;
    uint32_t phy_index;
    uint32_t signal_quality;
    uint32_t rx_rate;
    uint32_t tx_rate;
    /* security attributes */
    int32_t security[4];
} connection_attributes;

typedef struct {
    interface_info info;
    uint32_t signal_quality;
    uint32_t rx_rate;
} described_interface;

static const char *state_names[] = { "NotReady", "Connected", "AdHocNetworkFormed", "Disconnecting",
                                     "Disconnected", "Associating", "Discovering", "Authenticating" };

static int32_t read_state(const char *p)
{
    for (int i = 0; p != NULL && *p == '"' && i < 8; i++) {
        size_t length = strlen(state_names[i]);
        if (strncmp(p + 1, state_names[i], length) == 0 && p[1 + length] == '"')
            return i;
    }
    return 0;
}

static uint32_t read_number(const char *p)
{
    double value;
    return p != NULL && read_value(p, &value) != NULL ? (uint32_t)value : 0;
}

/* The described interfaces; returns how many, or -1 when the description has no "wlan" part. */
static int read_interfaces(described_interface *interfaces)
{
    char *text = read_description(getenv("STUBS_MACHINE"));
    if (text == NULL)
        return -1;
    int count = -1;
    const char *p = field(text, "wlan");
    if (p != NULL && *p == '[') {
        count = 0;
        for (p = skip_space(p + 1); *p == '{' && count < MAX_INTERFACES; count++) {
            const char *end = strchr(p, '}');
            if (end == NULL)
                break;
            char *object = strndup(p, end - p);
            described_interface *d = &interfaces[count];
            memset(d, 0, sizeof(*d));
            d->info.guid[0] = (unsigned char)(count + 1);
            read_string(field(object, "description"), d->info.description);
            d->info.state = read_state(field(object, "state"));
            d->signal_quality = read_number(field(object, "signalQuality"));
            d->rx_rate = read_number(field(object, "rxRate"));
            free(object);
            p = skip_space(end + 1);
            if (*p == ',')
                p = skip_space(p + 1);
        }
    }
    free(text);
    return count;
}

int WlanOpenHandle(uint32_t client_version, void *reserved, uint32_t *negotiated_version, void **client_handle)
{
    described_interface interfaces[MAX_INTERFACES];
    (void)client_version;
    (void)reserved;
    *client_handle = NULL;
    if (read_interfaces(interfaces) < 0)
        return ERROR_SERVICE_NOT_ACTIVE;
    *negotiated_version = 2;
    *client_handle = malloc(1);
    return ERROR_SUCCESS;
}

int WlanCloseHandle(void *client_handle, void *reserved)
{
    (void)reserved;
    if (client_handle == NULL)
        return ERROR_INVALID_PARAMETER;
    free(client_handle);
    return ERROR_SUCCESS;
}

int WlanEnumInterfaces(void *client_handle, void *reserved, interface_info_list **list)
{
    described_interface interfaces[MAX_INTERFACES];
    (void)reserved;
    if (client_handle == NULL)
        return ERROR_INVALID_PARAMETER;
    int count = read_interfaces(interfaces);
    if (count < 0)
        return ERROR_SERVICE_NOT_ACTIVE;
    *list = calloc(1, sizeof(interface_info_list) + count * sizeof(interface_info));
    (*list)->count = count;
    for (int i = 0; i < count; i++)
        (*list)->items[i] = interfaces[i].info;
    return ERROR_SUCCESS;
}

int WlanQueryInterface(void *client_handle, const unsigned char *guid, int opcode, void *reserved,
                       uint32_t *data_size, void **data, int *value_type)
{
    described_interface interfaces[MAX_INTERFACES];
    (void)reserved;
    if (client_handle == NULL || guid == NULL)
        return ERROR_INVALID_PARAMETER;
    if (opcode != OPCODE_CURRENT_CONNECTION)
        return ERROR_NOT_SUPPORTED;
    int count = read_interfaces(interfaces);
    for (int i = 0; i < count; i++) {
        if (memcmp(interfaces[i].info.guid, guid, 16) != 0)
            continue;
        if (interfaces[i].info.state != STATE_CONNECTED)
            return ERROR_INVALID_STATE;
        connection_attributes *connection = calloc(1, sizeof(connection_attributes));
        connection->state = STATE_CONNECTED;
        connection->signal_quality = interfaces[i].signal_quality;
        connection->rx_rate = interfaces[i].rx_rate;
        *data = connection;
        *data_size = sizeof(connection_attributes);
        *value_type = 0;
        return ERROR_SUCCESS;
    }
    return ERROR_NOT_FOUND;
}

void WlanFreeMemory(void *memory)
{
    free(memory);
}
