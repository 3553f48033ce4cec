-- The accounting link (InvService): applying it twice changes nothing.

-- The accounting program's web API: its stand-in serves on this machine (stubs/ContabilidadeEndpoint).
UPDATE I_Configuracao SET EndPointContab = 'http://localhost:8090/' WHERE Pk_Configuracao = 1 AND EndPointContab IS NULL;
