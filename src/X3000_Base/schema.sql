CREATE TABLE IF NOT EXISTS kaprsql
(
    prguid varchar(36) PRIMARY KEY,
    prdatum date NOT NULL,
    prrenr integer NOT NULL
);

CREATE TABLE IF NOT EXISTS kaprzlqusql
(
    przlquguid varchar(36) NOT NULL,
    przlquzeilennr integer NOT NULL,
    przlquart varchar(10) NOT NULL,
    przlqu_cc_cardtype integer NOT NULL DEFAULT 0,
    PRIMARY KEY (przlquguid, przlquzeilennr)
);
