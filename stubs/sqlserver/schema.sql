-- Stand-in for SQL Server: db/schema.sql's tables and procedures in MariaDB's dialect, loaded by
-- stubs/start. A procedure parameter that shares a column's name would stand for the column, so
-- the columns in SET and WHERE are qualified by their table.

CREATE TABLE IF NOT EXISTS tbl_OrderRequest
(
    LocalOrderID    INT AUTO_INCREMENT PRIMARY KEY,
    OrderMode       VARCHAR(20)    NULL,
    ClientCode      VARCHAR(50)    NULL,
    Exchange        CHAR(1)        NULL,
    ExchangeType    CHAR(1)        NULL,
    ScripCode       INT            NULL,
    ScriptData      VARCHAR(100)   NULL,
    OrderType       VARCHAR(10)    NULL,
    Qty             INT            NULL,
    DisQty          INT            NULL,
    Price           DECIMAL(18, 4) NULL,
    StopLossPrice   DECIMAL(18, 4) NULL,
    IsIntraday      BOOLEAN        NULL,
    OrderValidity   INT            NULL,
    AHPlaced        VARCHAR(1)     NULL,
    AppSource       VARCHAR(50)    NULL,
    DeviceID        VARCHAR(100)   NULL,
    AlgoID          INT            NULL,
    PublicIP        VARCHAR(50)    NULL,
    ValidTillDate   DATETIME(6)    NULL,
    LastRequestTime DATETIME(6)    NULL,
    RefreshRate     VARCHAR(10)    NULL,
    RemoteOrderID   VARCHAR(50)    NULL,
    CreatedAt       DATETIME(6)    NOT NULL DEFAULT CURRENT_TIMESTAMP(6)
);

CREATE TABLE IF NOT EXISTS tbl_OrderResponse
(
    OrderResponseID INT AUTO_INCREMENT PRIMARY KEY,
    OrderRequestID  INT            NULL,
    OrderMode       VARCHAR(20)    NULL,
    BrokerOrderID   INT            NULL,
    ClientCode      VARCHAR(50)    NULL,
    Exch            CHAR(1)        NULL,
    ExchType        CHAR(1)        NULL,
    ExchOrderID     VARCHAR(100)   NULL,
    LocalOrderID    INT            NULL,
    RMSResponseCode INT            NULL,
    Message         VARCHAR(500)   NULL,
    ScripCode       INT            NULL,
    Status          VARCHAR(20)    NULL,
    ResponseTime    DATETIME(6)    NULL,
    RemoteOrderID   VARCHAR(50)    NULL,
    CreatedAt       DATETIME(6)    NOT NULL DEFAULT CURRENT_TIMESTAMP(6)
);

CREATE TABLE IF NOT EXISTS tbl_OrderAction
(
    OrderActionID  INT AUTO_INCREMENT PRIMARY KEY,
    OrderMode      VARCHAR(20)  NULL,
    BrokerOrderID  INT          NULL,
    RemoteOrderID  VARCHAR(50)  NULL,
    ActionType     VARCHAR(20)  NULL,
    RequestPayload LONGTEXT     NULL,
    RequestedBy    VARCHAR(50)  NULL,
    CreatedAt      DATETIME(6)  NOT NULL DEFAULT CURRENT_TIMESTAMP(6)
);

CREATE TABLE IF NOT EXISTS tbl_Candle
(
    ScripCode   INT            NOT NULL,
    Exchange    VARCHAR(10)    NOT NULL,
    `Timestamp` DATETIME(6)    NOT NULL,
    `Open`      DECIMAL(18, 4) NOT NULL,
    High        DECIMAL(18, 4) NOT NULL,
    Low         DECIMAL(18, 4) NOT NULL,
    `Close`     DECIMAL(18, 4) NOT NULL,
    Volume      BIGINT         NOT NULL,
    PRIMARY KEY (ScripCode, Exchange, `Timestamp`)
);

DELIMITER //

CREATE OR REPLACE PROCEDURE pr_InsertOrderAction(
    IN OrderMode VARCHAR(20), IN BrokerOrderID INT, IN RemoteOrderID VARCHAR(50), IN ActionType VARCHAR(20),
    IN RequestPayload LONGTEXT, IN RequestedBy VARCHAR(50))
BEGIN
    INSERT INTO tbl_OrderAction (OrderMode, BrokerOrderID, RemoteOrderID, ActionType, RequestPayload, RequestedBy)
    VALUES (OrderMode, BrokerOrderID, RemoteOrderID, ActionType, RequestPayload, RequestedBy);
END //

CREATE OR REPLACE PROCEDURE pr_PlaceOrder_Request(
    IN OrderMode VARCHAR(20), IN ClientCode VARCHAR(50), IN Exchange CHAR(1), IN ExchangeType CHAR(1),
    IN ScripCode INT, IN ScriptData VARCHAR(100), IN OrderType VARCHAR(10), IN Qty INT, IN DisQty INT,
    IN Price DECIMAL(18, 4), IN StopLossPrice DECIMAL(18, 4), IN IsIntraday BOOLEAN, IN OrderValidity INT,
    IN AHPlaced VARCHAR(1), IN AppSource VARCHAR(50), IN DeviceID VARCHAR(100), IN AlgoID INT,
    IN PublicIP VARCHAR(50), IN ValidTillDate DATETIME(6), IN LastRequestTime DATETIME(6),
    IN RefreshRate VARCHAR(10), IN RemoteOrderID VARCHAR(50), OUT LocalOrderID INT)
BEGIN
    INSERT INTO tbl_OrderRequest (OrderMode, ClientCode, Exchange, ExchangeType, ScripCode, ScriptData,
        OrderType, Qty, DisQty, Price, StopLossPrice, IsIntraday, OrderValidity, AHPlaced, AppSource,
        DeviceID, AlgoID, PublicIP, ValidTillDate, LastRequestTime, RefreshRate, RemoteOrderID)
    VALUES (OrderMode, ClientCode, Exchange, ExchangeType, ScripCode, ScriptData,
        OrderType, Qty, DisQty, Price, StopLossPrice, IsIntraday, OrderValidity, AHPlaced, AppSource,
        DeviceID, AlgoID, PublicIP, ValidTillDate, LastRequestTime, RefreshRate, RemoteOrderID);
    SET LocalOrderID = LAST_INSERT_ID();
END //

CREATE OR REPLACE PROCEDURE pr_PlaceOrder_Response(
    IN OrderRequestID INT, IN OrderMode VARCHAR(20), IN BrokerOrderID INT, IN ClientCode VARCHAR(50),
    IN Exch CHAR(1), IN ExchType CHAR(1), IN ExchOrderID VARCHAR(100), IN LocalOrderID INT,
    IN RMSResponseCode INT, IN Message VARCHAR(500), IN ScripCode INT, IN Status VARCHAR(20),
    IN ResponseTime DATETIME(6), IN RemoteOrderID VARCHAR(50), OUT OrderResponseID INT)
BEGIN
    INSERT INTO tbl_OrderResponse (OrderRequestID, OrderMode, BrokerOrderID, ClientCode, Exch, ExchType,
        ExchOrderID, LocalOrderID, RMSResponseCode, Message, ScripCode, Status, ResponseTime, RemoteOrderID)
    VALUES (OrderRequestID, OrderMode, BrokerOrderID, ClientCode, Exch, ExchType,
        ExchOrderID, LocalOrderID, RMSResponseCode, Message, ScripCode, Status, ResponseTime, RemoteOrderID);
    SET OrderResponseID = LAST_INSERT_ID();
END //

CREATE OR REPLACE PROCEDURE pr_ModifyOrderRequest(
    IN OrderMode VARCHAR(20), IN RemoteOrderID VARCHAR(50), IN ExchOrderID VARCHAR(100), IN Qty INT,
    IN DisQty INT, IN Price DECIMAL(18, 4), IN StopLossPrice DECIMAL(18, 4))
BEGIN
    UPDATE tbl_OrderRequest o
    SET o.Qty = COALESCE(Qty, o.Qty),
        o.DisQty = COALESCE(DisQty, o.DisQty),
        o.Price = COALESCE(Price, o.Price),
        o.StopLossPrice = COALESCE(StopLossPrice, o.StopLossPrice)
    WHERE o.RemoteOrderID = RemoteOrderID;
END //

CREATE OR REPLACE PROCEDURE pr_ModifyOrder_Response(IN OrderMode VARCHAR(20), IN ExchOrderID VARCHAR(100))
BEGIN
    UPDATE tbl_OrderResponse r SET r.Status = 'Modified', r.OrderMode = OrderMode WHERE r.ExchOrderID = ExchOrderID;
END //

CREATE OR REPLACE PROCEDURE pr_CancelOrder_Request(
    IN OrderMode VARCHAR(20), IN ExchOrderID VARCHAR(100), IN Qty INT, IN DisQty INT,
    IN Price DECIMAL(18, 4), IN StopLossPrice DECIMAL(18, 4))
BEGIN
    UPDATE tbl_OrderResponse r SET r.Status = 'CancelRequested' WHERE r.ExchOrderID = ExchOrderID;
END //

CREATE OR REPLACE PROCEDURE pr_CancelOrder_Response(IN OrderMode VARCHAR(20), IN ExchOrderID VARCHAR(100))
BEGIN
    UPDATE tbl_OrderResponse r SET r.Status = 'Cancelled' WHERE r.ExchOrderID = ExchOrderID;
END //

CREATE OR REPLACE PROCEDURE pr_InsertCandle(
    IN ScripCode INT, IN Exchange VARCHAR(10), IN `Timestamp` DATETIME(6), IN `Open` DECIMAL(18, 4),
    IN High DECIMAL(18, 4), IN Low DECIMAL(18, 4), IN `Close` DECIMAL(18, 4), IN Volume BIGINT)
BEGIN
    REPLACE INTO tbl_Candle (ScripCode, Exchange, `Timestamp`, `Open`, High, Low, `Close`, Volume)
    VALUES (ScripCode, Exchange, `Timestamp`, `Open`, High, Low, `Close`, Volume);
END //

DELIMITER ;
