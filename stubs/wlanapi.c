/*
 * Stand-in for Wlanapi.dll, the Windows Native Wifi API, which Linux lacks: one Wi-Fi adapter with
 * a fixed GUID (the one that NetworkInterface.cs lists) whose radio starts with the software state
 * off and the hardware state on. It exports the six functions that NativeWiFi.cs declares, with C
 * types that match those declarations as they are. A change of the software state is told to the
 * callback registered for ACM twice, one after the other, from a thread of this library's own, as
 * Windows does.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_PARAMETER 87
#define WLAN_NOTIFICATION_SOURCE_ACM 0x00000008
#define WLAN_INTF_OPCODE_RADIO_STATE 4
#define WLAN_NOTIFICATION_ACM_OPERATIONAL_STATE_CHANGE 27
#define DOT11_RADIO_STATE_ON 1
#define DOT11_RADIO_STATE_OFF 2

typedef struct
{
    uint32_t data1;
    uint16_t data2;
    uint16_t data3;
    uint8_t data4[8];
} GUID;

typedef struct
{
    uint32_t phyIndex;
    int32_t softwareRadioState;
    int32_t hardwareRadioState;
} WLAN_PHY_RADIO_STATE;

typedef struct
{
    uint32_t numberOfPhys;
    WLAN_PHY_RADIO_STATE phyRadioState[1];
} WLAN_RADIO_STATE;

typedef struct
{
    uint32_t notificationSource;
    uint32_t notificationCode;
    GUID interfaceGuid;
    uint32_t dataSize;
    void *data;
} WLAN_NOTIFICATION_DATA;

typedef void (*WLAN_NOTIFICATION_CALLBACK)(WLAN_NOTIFICATION_DATA *data, void *context);

static const GUID adapterGuid = { 0x5A1F4E2C, 0x8B3D, 0x4C6E, { 0x9F, 0x70, 0x2D, 0x1E, 0x3B, 0x4A, 0x5C, 0x6D } };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t delivered = PTHREAD_COND_INITIALIZER;
static int deliveries;
static int32_t softwareRadioState = DOT11_RADIO_STATE_OFF;
static const int32_t hardwareRadioState = DOT11_RADIO_STATE_ON;
static uint32_t notificationSource;
static WLAN_NOTIFICATION_CALLBACK notificationCallback;
static void *notificationContext;
static int clientHandle;

static int IsAdapter(const GUID *guid)
{
    return guid != NULL && memcmp(guid, &adapterGuid, sizeof(GUID)) == 0;
}

int32_t WlanOpenHandle(uint32_t clientVersion, void *reserved, int32_t *negotiatedVersion, void **handle)
{
    *negotiatedVersion = 2;
    *handle = &clientHandle;
    return ERROR_SUCCESS;
}

int32_t WlanCloseHandle(void *handle, void *reserved)
{
    return ERROR_SUCCESS;
}

int32_t WlanQueryInterface(void *handle, const GUID *interfaceGuid, int32_t opCode, void *reserved,
    int32_t *dataSize, void **data, int32_t *opcodeValueType)
{
    if (opCode != WLAN_INTF_OPCODE_RADIO_STATE || !IsAdapter(interfaceGuid))
        return ERROR_INVALID_PARAMETER;

    WLAN_RADIO_STATE *radioState = malloc(sizeof(WLAN_RADIO_STATE));
    radioState->numberOfPhys = 1;
    radioState->phyRadioState[0].phyIndex = 0;
    pthread_mutex_lock(&lock);
    radioState->phyRadioState[0].softwareRadioState = softwareRadioState;
    pthread_mutex_unlock(&lock);
    radioState->phyRadioState[0].hardwareRadioState = hardwareRadioState;

    *dataSize = sizeof(WLAN_RADIO_STATE);
    *data = radioState;
    return ERROR_SUCCESS;
}

void WlanFreeMemory(void *memory)
{
    free(memory);
}

/* Runs on its own thread, and calls the callback holding no lock, since the callback queries the
 * radio again. */
static void *NotifyStateChange(void *unused)
{
    pthread_mutex_lock(&lock);
    WLAN_NOTIFICATION_CALLBACK callback = (notificationSource & WLAN_NOTIFICATION_SOURCE_ACM) ? notificationCallback : NULL;
    void *context = notificationContext;
    if (callback != NULL)
        deliveries++;
    pthread_mutex_unlock(&lock);

    if (callback == NULL)
        return NULL;

    WLAN_NOTIFICATION_DATA data = { WLAN_NOTIFICATION_SOURCE_ACM, WLAN_NOTIFICATION_ACM_OPERATIONAL_STATE_CHANGE, adapterGuid, 0, NULL };
    callback(&data, context);
    callback(&data, context);

    pthread_mutex_lock(&lock);
    deliveries--;
    pthread_cond_broadcast(&delivered);
    pthread_mutex_unlock(&lock);
    return NULL;
}

int32_t WlanSetInterface(void *handle, const GUID *interfaceGuid, int32_t opCode, uint32_t dataSize,
    const void *data, void *reserved)
{
    if (opCode != WLAN_INTF_OPCODE_RADIO_STATE || !IsAdapter(interfaceGuid)
        || data == NULL || dataSize < sizeof(WLAN_PHY_RADIO_STATE))
        return ERROR_INVALID_PARAMETER;

    int32_t state = ((const WLAN_PHY_RADIO_STATE *)data)->softwareRadioState;
    pthread_mutex_lock(&lock);
    int changed = state != softwareRadioState;
    softwareRadioState = state;
    pthread_mutex_unlock(&lock);

    if (changed)
    {
        pthread_t thread;
        if (pthread_create(&thread, NULL, NotifyStateChange, NULL) == 0)
            pthread_detach(thread);
    }
    return ERROR_SUCCESS;
}

uint32_t WlanRegisterNotification(void *handle, uint32_t notifSource, int32_t ignoreDuplicate,
    WLAN_NOTIFICATION_CALLBACK callback, void *callbackContext, void *reserved, uint32_t *prevNotifSource)
{
    pthread_mutex_lock(&lock);
    /* Waits for a delivery in flight, so that a callback being replaced is not freed while it runs. */
    while (deliveries > 0)
        pthread_cond_wait(&delivered, &lock);
    if (prevNotifSource != NULL)
        *prevNotifSource = notificationSource;
    notificationSource = notifSource;
    notificationCallback = callback;
    notificationContext = callbackContext;
    pthread_mutex_unlock(&lock);
    return ERROR_SUCCESS;
}
